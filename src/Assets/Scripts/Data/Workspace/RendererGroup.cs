/*
 * Holds an inspector-assigned array of renderers on one component.
 */
using UnityEngine;

public class RendererGroup : MonoBehaviour
{
    public Renderer[] renderers;
}

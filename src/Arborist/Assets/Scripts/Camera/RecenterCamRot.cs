/*
 * Declares a component that has no fields or behavior of its own.
 */
using UnityEngine;

public class RecenterCamRot : MonoBehaviour
{
    
}

/*
 * An empty component that is flagged to run in edit mode and defines no behaviour of its own.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DialogueCleanup : MonoBehaviour{
}

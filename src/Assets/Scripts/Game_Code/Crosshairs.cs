/*
 * Moves a crosshair toward wherever the pointer is held down, unless the press lands on an
 * IPointerTap receiver. It uses InputRaycaster.current both to read the pointer state and to
 * raycast. Update eases the origin transform toward the stored destination each frame. The
 * destination is what gets saved, and loading it snaps both the position and the destination so
 * the crosshair does not glide after a load.
 */
using UnityEngine.Splines;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;

public class Crosshairs : MonoBehaviour, ISaveable
{
    public float moveSpeed;

    public Transform origin;

    public Camera mainCam;

    Vector3 destination;

    Vector3 startPos;

    private const float moveThresholdSq = 0.1f;
    const float zOffset = -0.1f;

    CrosshairsTarget target;

    private void OnEnable()
    {
        // The start position is the origin pushed 0.1 back along z, and every later destination
        // keeps this z.
        startPos = origin.position;
        startPos.z += zOffset;
        origin.position = startPos;
        destination = startPos;
    }

    void UpdatePointer()
    {
        if (!InputRaycaster.current.input.pointer.press.IsInProgress())
            return;
    }

    private void Update()
    {
        if(InputRaycaster.current.input.pointer.press.IsInProgress())
        {
            IPointerTap tapTarget = null;
            InputRaycaster.current.CastRayAt(InputRaycaster.current.lastPointerPos, ref tapTarget, InputRaycaster.current.mask);
            if (tapTarget == null)
            {
                var screenPos = InputRaycaster.current.lastPointerPos;
                // The Vector2 becomes a Vector3 with z 0, and z is then overwritten with the start
                // depth.
                destination = mainCam.ScreenToWorldPoint(screenPos);
                destination.z = startPos.z;
            }
        }


        var pos = origin.position;
        var diff = destination - pos;

        // Movement stops once the squared distance is 0.1 or less, which is a distance of about
        // 0.316 units.
        if (diff.sqrMagnitude <= moveThresholdSq)
            return;

        // This moves a fixed fraction of the remaining gap each frame. For example, with moveSpeed
        // 5 and a 0.02 s frame it moves 10% of the way, so motion slows on approach.
        origin.position = Vector3.Lerp(pos, destination, moveSpeed * Time.deltaTime);
    }

    public class SaveData
    {
        public Vector3 position;
    }

    public string SaveToJson()
    {
        return JsonUtility.ToJson(new SaveData()
        {
            position = destination
        });
    }

    public bool loading { get; set; }

    public void Load(string json)
    {
        var saveData = JsonUtility.FromJson<SaveData>(json);

        origin.position = saveData.position;
        destination = saveData.position;
    }

    public string path { get; set; }

    /// <summary>
    /// Disabling the component writes the current destination to disk.
    /// </summary>
    private void OnDisable()
    {
        ((ISaveable)this).SaveToDisk();
    }
}

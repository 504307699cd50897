/*
 * Orbits the camera around the player: Update reads rotation rates from middle-mouse drag or the
 * InputManager's Rotation vector, and LateUpdate adds them to the camera's pitch and yaw and
 * places it at the player's position plus the rotated offset.
 */
using UnityEngine;
using GALROTO.UI;

public class CameraMovement : MonoBehaviour
{
    public GameObject player;
    public Vector3 offset;
    public float yMouseRot;
    public float xMouseRot;
    public float rotSpeed = 60f;
    public float rotSmoothSpeed = 10f;

    void Start()
    {
        offset = transform.position - player.transform.position;
        offset.y = 2.0f;
        offset.x = 0f;
        offset.z = -4.5f;
    }

    private void HandleInput()
    {
        if (Input.GetMouseButton(2))
        {
            xMouseRot = Input.GetAxis("Mouse X") * rotSpeed;
            yMouseRot = -Input.GetAxis("Mouse Y") * rotSpeed;
        }
        else
        {
            var dis = InputManager.Instance.GetVector2("Rotation");
            xMouseRot = dis.x  * rotSpeed * 0.1f;
            yMouseRot = -dis.y * rotSpeed * 0.1f;
        }
    }

    private void Update()
    {
        HandleInput();
    }

    void LateUpdate()
    {
        Transform camTransform = transform;
        var eulers = camTransform.localRotation.eulerAngles;
        // Mouse Y drives pitch and Mouse X drives yaw; e.g. Mouse X 0.5 gives xMouseRot 30, and
        // with deltaTime 0.02 and rotSmoothSpeed 10 yaw grows 6 degrees this frame.
        var tempX = eulers.x + yMouseRot * Time.deltaTime * rotSmoothSpeed;
        var tempY = eulers.y + xMouseRot * Time.deltaTime * rotSmoothSpeed;
        Quaternion rotation = Quaternion.Euler(tempX, tempY, 0f);
        camTransform.localRotation = rotation;
        camTransform.position = player.transform.position + rotation * offset;
    }
}

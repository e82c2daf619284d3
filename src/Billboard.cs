/*
 * Turns this object to face the main camera after other updates each frame, matching the camera's
 * rotation when it is orthographic and otherwise aiming at its position.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    Transform cameraTransform;
    bool isOrthographic = true;

    void Start() {
        cameraTransform = Camera.main.transform;
        isOrthographic = Camera.main.orthographic;
    }

    void LateUpdate() {
        if (isOrthographic) {
            // 正射影カメラ
            transform.rotation = cameraTransform.rotation;
        }
        else {
            // 透視投影カメラ
            transform.LookAt(cameraTransform.position);
            // LookAt points the local forward axis at the camera, so a half turn about local Y
            // shows the front instead.
            transform.Rotate(0.0f, 180.0f, 0.0f, Space.Self);
        }
    }
}

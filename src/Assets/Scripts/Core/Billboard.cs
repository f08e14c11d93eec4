/*
 * Each LateUpdate, points the object's forward axis away from the main camera, so attached text
 * faces it.
 */
using UnityEngine;

namespace DalriVan
{
    // Tekst uvijek okrenut prema kameri
    public class Billboard : MonoBehaviour
    {
        void LateUpdate()
        {
            var cam = Camera.main;
            // No camera tagged MainCamera leaves the rotation as it is.
            if (cam != null)
                transform.rotation = Quaternion.LookRotation(transform.position - cam.transform.position);
        }
    }
}

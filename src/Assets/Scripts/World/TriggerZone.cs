/*
 * Marks a box-shaped area that reacts once per entry. Each frame, Update checks whether the point
 * one unit above the player's position lies in a world-aligned box of _size centred on the zone.
 * Only on the change from outside to inside does it mark the zone's name as discovered, set the
 * optional flag, show the optional message and raise Entered. _inside keeps the state for the next
 * frame.
 */
using System;
using UnityEngine;

namespace DalriVan
{
    /// <summary>Imenovana oblast: kad igrač uđe, mjesto je otkriveno, postavi se zastavica i javi se Entered.</summary>
    public class TriggerZone : MonoBehaviour
    {
        public string flag = "", message = "";
        public event Action Entered;
        Vector3 _size;
        bool _inside;

        public static TriggerZone Create(Transform parent, Vector3 center, Vector3 size, string name,
            string flagOnEnter = "", string messageOnEnter = "")
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = center;
            var z = go.AddComponent<TriggerZone>();
            z._size = size; z.flag = flagOnEnter; z.message = messageOnEnter;
            return z;
        }

        void Update()
        {
            var p = GameController.I ? GameController.I.player : null;
            bool inside = p && new Bounds(transform.position, _size).Contains(p.transform.position + Vector3.up);
            if (inside && !_inside)
            {
                GameState.Discover(name);
                if (flag != "") GameState.SetFlag(flag);
                if (message != "") GameState.Say(message);
                Entered?.Invoke();
            }
            _inside = inside;
        }
    }
}

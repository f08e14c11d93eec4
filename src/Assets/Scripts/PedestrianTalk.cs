/*
 * Makes a pedestrian talkable only while it is set, standing and not fleeing, showing its prompt
 * and passing the interaction to its Talk method.
 */
using UnityEngine;

namespace DalriVan
{
    /// Razgovor s prolaznikom.
    public class PedestrianTalk : Interactable
    {
        public Pedestrian ped;
        public override bool CanInteract => ped && !ped.KnockedDown && !ped.Fleeing;
        public override Vector3 Point => transform.position + Vector3.up * 1.2f;
        public override string Prompt => ped ? ped.Prompt : "";
        public override void Interact(PlayerController p) { if (ped) ped.Talk(p); }
    }
}

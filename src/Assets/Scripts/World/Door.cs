/*
 * Runs a lockable door that the player opens and closes with the interact key. Create builds a
 * root at localPos, a hinge child at the left edge and a cube wing hung from the hinge, so turning
 * the hinge swings the wing about that edge. Interact first clears a lock with the key item or, on
 * lockpickable doors, the tehnika_1 skill, then flips open. SetOpen copies open into the vrata_
 * flag, and Create reads that flag back so a rebuilt door keeps its state. Update eases the hinge
 * toward the open or closed angle.
 */
using UnityEngine;

namespace DalriVan
{
    /// <summary>Vrata s bravom: otvara ih ključ, vještina Obijanje brava ili otključavanje (otkljucano_uid, npr. HAKER).
    /// Otvorena pamti zastavicom vrata_uid i takva se vraćaju pri gradnji.</summary>
    public class Door : Interactable
    {
        public string uid, requiredItem;
        public bool open, lockpickable, hackable = true;
        public string lockedText = "Zaključano.";
        Transform _hinge;

        /// <summary>
        /// The door counts as locked only while requiredItem is non-empty and no otkljucano_ flag
        /// exists for this uid.
        /// </summary>
        public bool IsLocked => requiredItem != "" && !GameState.Flag("otkljucano_" + uid);
        public override string Prompt => open ? "Zatvori vrata" : "Otvori vrata";
        public override Vector3 Point => transform.position + Vector3.up * 1.1f;

        public override void Interact(PlayerController p)
        {
            if (!open && IsLocked)
            {
                if (GameState.Has(requiredItem)) GameState.Say("Otključao si vrata.");
                else if (lockpickable && GameState.HasSkill("tehnika_1")) GameState.Say("Obio si bravu.");
                else { GameState.Say(lockedText); return; }
                // Storing the unlock makes IsLocked false, so later uses skip the key and skill
                // checks.
                GameState.Flags.Add("otkljucano_" + uid);
            }
            SetOpen(!open);
        }

        public void SetOpen(bool o)
        {
            open = o;
            if (o) GameState.SetFlag("vrata_" + uid); else GameState.Flags.Remove("vrata_" + uid);
        }

        // krilo se okreće oko šarke
        void Update() => _hinge.localRotation = Quaternion.RotateTowards(_hinge.localRotation,
            Quaternion.Euler(0f, open ? -100f : 0f, 0f), 150f * Time.deltaTime);

        public static Door Create(Transform parent, string uid, Vector3 localPos, float width, float height,
            string requiredItem, bool lockpickable, Color color)
        {
            var go = new GameObject("vrata_" + uid);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            var d = go.AddComponent<Door>();
            d.uid = uid; d.requiredItem = requiredItem; d.lockpickable = lockpickable;
            d.open = GameState.Flag("vrata_" + uid);
            d._hinge = new GameObject("sarka").transform;
            d._hinge.SetParent(go.transform, false);
            d._hinge.localPosition = new Vector3(-width / 2f, 0f, 0f);
            // The hinge starts at its final angle, so a door loaded open does not swing on its
            // first frame.
            d._hinge.localRotation = Quaternion.Euler(0f, d.open ? -100f : 0f, 0f);
            var wing = GameObject.CreatePrimitive(PrimitiveType.Cube);
            wing.name = "krilo";
            wing.transform.SetParent(d._hinge, false);
            wing.transform.localPosition = new Vector3(width / 2f, height / 2f, 0f);
            wing.transform.localScale = new Vector3(width, height, 0.1f);
            wing.GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(color, 0.4f, 0.5f);
            return d;
        }
    }
}

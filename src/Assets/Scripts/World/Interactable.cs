/*
 * Defines a shared base for things the player acts on, plus two concrete kinds. Each enabled
 * Interactable stays in the static All list from OnEnable until OnDisable, so callers can scan the
 * live ones without searching the scene. Pickup adds an item to the bag and records an uzeto_
 * flag, so its Create returns null on later builds. Usable runs a supplied action and, when
 * oneTime, records iskoristeno_ so CanInteract turns false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalriVan
{
    /// <summary>Sve s čim igrač radi tipkom interakcije; PlayerController bira najbližu.</summary>
    public abstract class Interactable : MonoBehaviour
    {
        /// <summary>
        /// A subclass that overrides OnEnable or OnDisable must call the base, or this list goes
        /// stale.
        /// </summary>
        public static readonly List<Interactable> All = new List<Interactable>();

        protected virtual void OnEnable() => All.Add(this);
        protected virtual void OnDisable() => All.Remove(this);

        public virtual Vector3 Point => transform.position;
        public abstract string Prompt { get; }
        public virtual bool CanInteract => true;
        public abstract void Interact(PlayerController p);
    }

    /// <summary>Predmet na tlu koji ide u torbu; uzet ostaje uzet (zastavica uzeto_uid).</summary>
    public class Pickup : Interactable
    {
        public string itemId, uid;
        public int amount = 1;

        public override string Prompt => "Uzmi: " + ItemDB.Items[itemId].name + (amount > 1 ? " ×" + amount : "");

        public override void Interact(PlayerController p)
        {
            // If AddItem returns false, no flag is set and the object stays, so the player can try
            // again.
            if (!GameState.AddItem(itemId, amount)) return;
            GameState.SetFlag("uzeto_" + uid);
            Destroy(gameObject);
        }

        public static Pickup Create(Transform parent, string itemId, string uid, Vector3 localPos, int amount = 1)
        {
            if (GameState.Flag("uzeto_" + uid)) return null;
            var go = new GameObject("predmet_" + uid);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            var pk = go.AddComponent<Pickup>();
            pk.itemId = itemId; pk.uid = uid; pk.amount = amount;
            // mala svijetla kutija u boji predmeta
            var vis = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The visual cube's collider is removed at once, so the pickup gets no collider from
            // it.
            DestroyImmediate(vis.GetComponent<Collider>());
            vis.transform.SetParent(go.transform, false);
            vis.transform.localPosition = Vector3.up * 0.12f;
            vis.transform.localScale = Vector3.one * 0.24f;
            vis.GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(ItemDB.Items[itemId].color, 0.5f, 0f, true);
            return pk;
        }
    }

    /// <summary>Mjesto s radnjom (krevet, bilješka, panel…). Jednokratna radnja koja uspije
    /// postavlja iskoristeno_uid i više se ne nudi.</summary>
    public class Usable : Interactable
    {
        public string uid, prompt;
        public bool oneTime;
        public Func<PlayerController, bool> action;

        public override string Prompt => prompt;
        public override bool CanInteract => !(oneTime && GameState.Flag("iskoristeno_" + uid));

        public override void Interact(PlayerController p)
        {
            // The action's return value decides whether it counts as used, so a false result
            // leaves a one-time action available.
            if (action(p) && oneTime) GameState.SetFlag("iskoristeno_" + uid);
        }

        public static Usable Create(Transform parent, string uid, Vector3 localPos, string prompt,
            Func<PlayerController, bool> action, bool oneTime = false)
        {
            var go = new GameObject("radnja_" + uid);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            var u = go.AddComponent<Usable>();
            u.uid = uid; u.prompt = prompt; u.action = action; u.oneTime = oneTime;
            return u;
        }
    }
}

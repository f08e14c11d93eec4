/*
 * Shows a full-screen 18+ warning and pauses the game until the player confirms. Create adds the
 * component only outside the editor and only while the saved flag is not 1. Start saves the time
 * scale and sets it to zero. On confirm, OnGUI restores the time scale, saves the flag and removes
 * the component; the other button quits the application.
 */
using UnityEngine;

namespace DalriVan
{
    // Zaslon upozorenja 18+ pri prvom pokretanju.
    public class AgeGate : MonoBehaviour
    {
        private const string Key = "pb_18plus";
        private bool _show;
        /// <summary>
        /// Holds the time scale that was active before the pause.
        /// </summary>
        private float _old = 1f;

        public static void Create(GameObject host)
        {
            if (Application.isEditor) return; // u editoru ne smeta rad
            if (PlayerPrefs.GetInt(Key, 0) == 1) return;
            host.AddComponent<AgeGate>();
        }

        void Start()
        {
            _show = true;
            _old = Time.timeScale;
            // OnGUI keeps running while time scale is zero, so the buttons still work.
            Time.timeScale = 0f;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        void OnGUI()
        {
            if (!_show) return;
            // The UI scales to screen height, clamped to 0.7–2.
            float s = Mathf.Clamp(Screen.height / 1080f, 0.7f, 2f);
            GUI.matrix = Matrix4x4.Scale(new Vector3(s, s, 1f));
            float w = Screen.width / s, h = Screen.height / s;
            GUI.color = new Color(0, 0, 0, 0.93f);
            GUI.DrawTexture(new Rect(0, 0, w, h), Texture2D.whiteTexture);
            GUI.color = Color.white;
            var big = new GUIStyle(GUI.skin.label)
            { fontSize = 46, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter,
              normal = { textColor = new Color(1f, 0.3f, 0.25f) } };
            var txt = new GUIStyle(GUI.skin.label)
            { fontSize = 22, alignment = TextAnchor.MiddleCenter, wordWrap = true,
              normal = { textColor = new Color(0.92f, 0.9f, 0.86f) } };
            GUI.Label(new Rect(0, h * 0.18f, w, 70f), "UPOZORENJE  18+", big);
            GUI.Label(new Rect(w * 0.2f, h * 0.32f, w * 0.6f, 220f),
                "PAKLENA BAŠTA je igra za punoljetne.\n\n" +
                "Sadrži nasilje i borbu, kockanje (kladionica), alkohol i duhan te temu kriminala.\n" +
                "Nema eksplicitnog seksualnog sadržaja.\n\nDa li imaš 18 ili više godina?", txt);
            var btn = new GUIStyle(GUI.skin.button) { fontSize = 24, fontStyle = FontStyle.Bold };
            if (GUI.Button(new Rect(w / 2f - 260f, h * 0.68f, 240f, 60f), "IMAM 18+", btn))
            {
                // Saving right away keeps the flag even if the game exits before PlayerPrefs would
                // normally write it.
                PlayerPrefs.SetInt(Key, 1); PlayerPrefs.Save();
                _show = false;
                // If the game was already paused when Start ran, it resumes at 1 so it is not left
                // frozen.
                Time.timeScale = _old <= 0 ? 1f : _old;
                // On mobile the cursor stays free; on desktop it is locked again for play.
                if (!Settings.IsMobile) { Cursor.lockState = CursorLockMode.Locked; Cursor.visible = false; }
                Destroy(this);
            }
            if (GUI.Button(new Rect(w / 2f + 20f, h * 0.68f, 240f, 60f), "IZLAZ", btn))
                Application.Quit();
        }
    }
}

// Stand-in for the GearMenu helper: a button added to the game's gear menu is kept as a
// GameObject named after it, holding its icon, its callback and its frame colour.
using System;
using UnityEngine;

namespace GearMenu
{
    public static class Buttons
    {
        public static GameObject Add(string name, UnityInjector.PluginBase plugin, byte[] pngData, Action<GameObject> action)
        {
            GameObject go = new GameObject(name);
            GearButton button = go.AddComponent<GearButton>();
            button.hIcon = new Texture2D(1, 1);
            button.hIcon.LoadImage(pngData);
            button.hAction = action;
            return go;
        }

        public static void SetFrameColor(GameObject go, Color color)
        {
            go.GetComponent<GearButton>().hFrameColor = color;
        }
    }

    public class GearButton : MonoBehaviour
    {
        public Texture2D hIcon;
        public Action<GameObject> hAction;
        public Color hFrameColor;

        // ユーザーがボタンを押した
        public void Click() { hAction(gameObject); }
    }
}

// Stand-in for the NGUI classes inside the game's Assembly-CSharp that the preset list uses:
// PresetCtrl, UIScrollView and UITexture (a texture shown on a button).
using UnityEngine;

public class PresetCtrl : MonoBehaviour { }

public class UIScrollView : MonoBehaviour { }

public class UITexture : MonoBehaviour
{
    public Texture mainTexture;
}

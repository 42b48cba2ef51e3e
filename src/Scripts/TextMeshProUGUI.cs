/*
 * Minimal text component whose public text string other scripts assign to display values.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI
    {
        public string text;
    }
}

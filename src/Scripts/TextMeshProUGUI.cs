using UnityEngine;
using UnityEngine.UI;

class TextMeshProUI { }

// Stand-in for NGUI's UIRoot: marks the top of a UI hierarchy (UIRect.root finds it); the host sets up its camera and scale.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
}

// Stand-in for SALSA LipSync (CrazyMinnow.SALSA): the Salsa lip-sync component; here it only holds its enabled state (no audio analysis, no face to animate).
using UnityEngine;

namespace CrazyMinnow.SALSA
{
    public class Salsa : MonoBehaviour { }
}

/*
 * Empty MonoBehaviour component with no fields or methods.
 */
using UnityEngine;

namespace MeldaVik.UI
{
    public class UIAnimation : MonoBehaviour
    {
    }
}

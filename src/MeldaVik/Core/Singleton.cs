/*
 * Adds nothing to SingletonComponent; it only gives the same base a shorter name.
 */
using UnityEngine;

namespace MeldaVik.Core
{
    public abstract class Singleton<T> : SingletonComponent<T> where T : MonoBehaviour
    {
    }
}

/*
 * Declares a MonoBehaviour with no members of its own.
 */
using UnityEngine;

namespace EscapeSystem.ObjReference
{
    public class ObjReferenceGroup : MonoBehaviour { }
}

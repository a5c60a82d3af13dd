/*
 * Named ReorderableArray subclasses for scene object lists, marked Serializable so Unity can store
 * them as fields.
 */
using System;
using EscapeSystem;
using Malee;
using UnityEngine;

namespace StageExtension
{
    [Serializable]
    public class BgObjEventList : ReorderableArray<BgObjEvent> { }

    [Serializable]
    public class UpObjEventList : ReorderableArray<UpObjEvent> { }

    [Serializable]
    public class TransformList : ReorderableArray<Transform> { }
}

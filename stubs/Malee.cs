// Stand-in for the Malee reorderable-list package: the attribute and the list type the scripts declare.
using System;
using System.Collections.Generic;

namespace Malee
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ReorderableAttribute : Attribute { }

    public class ReorderableArray<T> : List<T> { }
}

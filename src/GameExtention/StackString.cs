/*
 * A plain stack of strings under its own named type.
 */
using System.Collections.Generic;

namespace GameExtention
{
    public class StackString : Stack<string> { }
}

/*
 * Holds one shared static flag that starts as true.
 */
using System;

namespace Sdmt.Classes
{
    static class TabControlState
    {
        static internal Boolean IsParentHandlingEvent { get; set; } = true;
    }
}

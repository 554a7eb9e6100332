/*
 * Flags for a custom draw stage: masking with ExtentMask gives the extent's coordinate space, and
 * Opaque is a separate bit.
 */
using System;
using Cylevo.InterMap.MapCore;

namespace Cylevo.InterMap.CustomDraw
{
    [Flags]
    public enum CustomDrawStageFlags
    {
        NoExtent = 0,

        ExtentInWorldCoordinates = 0x1,

        ExtentInPixelCoordinates = 0x2,

        ExtentMask = 0x3,

        Opaque = 0x4,
    }
}

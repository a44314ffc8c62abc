/*
 * Callback receiving an animation name, a frame number and a frame index.
 */
using System;

namespace org.flixel
{
    public delegate void FlxAnimationCallback(String Name, uint Frame, int FrameIndex);

}

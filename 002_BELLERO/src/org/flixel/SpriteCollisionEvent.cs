/*
 * Collision handler taking a sender and a FlxSpriteCollisionEvent, returning a Boolean.
 */
using System;

namespace org.flixel
{
    public delegate Boolean SpriteCollisionEvent(Object sender, FlxSpriteCollisionEvent e);
}

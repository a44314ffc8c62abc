using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace org.flixel
{
    #region Events
    /// <summary>
    /// A special flixel event that fires after an effect finishes.
    /// </summary>
    public class FlxEffectCompletedEvent : EventArgs
    {
        private EffectType _effectType;

        /// <summary>
        /// Initializes a new instance.
        /// Is mainly useful for custom effects.
        /// </summary>
        /// <param name="Effect">Default value to pass to listener.</param>
        public FlxEffectCompletedEvent(EffectType Effect)
            : base()
        {
            _effectType = Effect;
        }

        /// <summary>
        /// The Effect object that fires this event
        /// </summary>
        public EffectType effect
        {
            get { return _effectType; }
            set { _effectType = value; }
        }
    }

    /// <summary>
    /// A special flixel event that fires after two objects collide.
    /// </summary>
    public class FlxSpriteCollisionEvent : EventArgs
    {
        private FlxObject _s1;
        private FlxObject _s2;
        

        /// <summary>
        /// Initializes a new instance.
        /// Is mainly useful when an overlap happends.
        /// </summary>
        /// <param name="Attacker">Colliding object.</param>
        /// <param name="Target">Target that the colliding object hits.</param>
        public FlxSpriteCollisionEvent(FlxObject Attacker, FlxObject Target)
            : base()
        {
            _s1 = Attacker;
            _s2 = Target;
            
        }

        /// <summary>
        /// The colliding or "attacking" object.
        /// </summary>
        public FlxObject Object1
        {
            get { return _s1; }
            set { _s1 = value; }
        }

        /// <summary>
        /// The target of a collision.
        /// </summary>
        public FlxObject Object2
        {
            get { return _s2; }
            set { _s2 = value; }
        }
    }

    /// <summary>
    /// A special flixel event that fires on mouse events.
    /// </summary>
    public class FlxMouseEvent : EventArgs
    {
        private MouseEventType _mouseType;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="MouseEvent"></param>
        public FlxMouseEvent(MouseEventType MouseEvent)
            : base()
        {
            _mouseType = MouseEvent;
        }

        /// <summary>
        /// The Mouse event that occured
        /// </summary>
        public MouseEventType eventType
        {
            get { return _mouseType; }
        }
    }
    #endregion
    #region Pixel Effects

    /// <summary>
    /// A square pixel that shows a stack of colour layers. It fades the top layer out each update
    /// until only the final colour is left.
    /// </summary>
    public class FlxLogoPixel : FlxSprite
    {
        List<Color> _layers = new List<Color>();
        int _curlayer;
        /// <summary>
        /// The source is a single texel of the white graphic, stretched to full size and tinted by
        /// each layer colour.
        /// </summary>
        Rectangle rctSrc = new Rectangle(1, 1, 1, 1);

        public FlxLogoPixel(int xPos, int yPos, int pixelSize, int index, Color finalColor)
            : base(xPos, yPos)
        {
            createGraphic(pixelSize, pixelSize, Color.White);

            Color[] colors = 
            {
                new Color(255,0,0),
                new Color(0,255,0),
                new Color(0,0,255),
                new Color(255,255,0),
                new Color(0,255,255)
            };
            //make a list of all the colors to fade through and 
            //add a "0 point" with the final color, so it doesn't stop.
            _layers.Add(finalColor);
            // index is the starting offset into colors and must be 0 to 4, otherwise the first
            // lookup throws. Index 3 stacks final, yellow, cyan, red, green, blue.
            for (int i = 0; i < colors.Length; i++)
            {
                _layers.Add(colors[index]);
                if (++index >= colors.Length) { index = 0; }
            }
            //set up the current layer
            _curlayer = _layers.Count - 1;

        }

        public override void update()
        {
            // Layer 0 holds the final colour and never fades, so the pixel stops changing here.
            if (_curlayer == 0)
                return;

            Color col = _layers[_curlayer];
            // Alpha drops by 25 on each update call, regardless of elapsed time. From 255 it takes
            // 11 updates (255, 230 … 30, 5, then 0) before the next layer down is exposed.
            if (col.A >= 25)
            {
                _layers[_curlayer] =
                    new Color(_layers[_curlayer].R, _layers[_curlayer].G, _layers[_curlayer].B, _layers[_curlayer].A - (int)(25f));
            }
            else
            {
                _layers[_curlayer] =
                    new Color(_layers[_curlayer].R, _layers[_curlayer].G, _layers[_curlayer].B, (byte)0);

                _curlayer--;
            }
        }

        
        public override void render(SpriteBatch spriteBatch)
        {
            // Draws from the final colour upward, so each translucent layer blends over the ones
            // beneath it.
            for (int i = 0; i <= _curlayer; ++i)
            {
                spriteBatch.Draw(_tex, new Rectangle((int)x, (int)y, (int)width, (int)height), rctSrc, _layers[i]);
            }
        }


    }
    #endregion
}

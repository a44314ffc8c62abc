/*
 * Plays a cinematic described in an XML content file as a set of scheduled tweens. load() drops
 * any previous cinematic and creates a full-screen black sprite used for fades. It then parses the
 * Cinematic root: StageItems become image, rectangle or text items, kept by friendly name and
 * added to the main layer. Timeline Events become tweens queued in a TweenManager at their start
 * times. Positions and rectangle sizes in the file are fractions of the screen width and height.
 * update() advances the tweens and counts the timeline duration down, and sets finished once that
 * duration drops below zero.
 */
using org.flixel;
using Microsoft.Xna.Framework;

using System.Xml.Linq;
using System.Linq;
using System;

using System.Collections.Generic;

namespace BELLERO.Tween
{
    class AnimationStage
    {

        /// <summary>
        /// Lookups use the indexer, so an unknown event type throws KeyNotFoundException.
        /// _loadStageTimeline's catch swallows it, and the timeline stops loading at that event.
        /// </summary>
        static protected readonly Dictionary<string, eEventType> EventTypeFromString = new Dictionary<string, eEventType>()
        {
              {"moveTo",      eEventType.MoveTo}
            , {"scaleTo",     eEventType.ScaleTo}
            , {"alphaTo",     eEventType.AlphaTo}
            , {"angleTo",     eEventType.AngleTo}
            , {"colorTo",     eEventType.ColorTo}
            , {"fadeIn",      eEventType.FadeIn}
            , {"fadeOut",     eEventType.FadeOut}
            , {"flash",       eEventType.Flash}
            , {"playTracks",  eEventType.PlayTracks}
            , {"playSound",   eEventType.PlaySound}
        };

        /// <summary>
        /// Matching is exact and case-sensitive. Any other ease value makes _getEaseType throw.
        /// </summary>
        static protected readonly Dictionary<string, EaseType> EaseTypeFromString = new Dictionary<string, EaseType>()
        {
              {"outbounce", EaseType.EASE_OUTBOUNCE}
            , {"inoutsin",  EaseType.EASE_INOUTSIN}
            , {"linear",    EaseType.EASE_LINEAR}

        };


        protected enum eEventType
        {
            MoveTo
            , ScaleTo
            , AlphaTo
            , AngleTo
            , ColorTo
            , FadeIn
            , FadeOut
            , Flash
            , PlayTracks
            , PlaySound
        }
        
        /// <summary>
        /// When step-by-step is on, the timeline only advances on frames where m_bTickThisFrame is
        /// set. update() clears that flag after each tick.
        /// </summary>
        private bool m_bStepByStep = false;
        private bool m_bTickThisFrame = false;

        /// <summary>
        /// Set only after both the stage items and the timeline have been parsed. update() does
        /// nothing while this is false.
        /// </summary>
        private bool m_bLoaded = false;
        private FlxSprite m_fadeInOutItem;
        private Dictionary<string, BelleroStageImageItem> m_itemsImg;
        private BelleroGroup m_mainLayer;
        private TweenManager m_tweenManager;
        private float m_version;
        /// <summary>
        /// Remaining timeline time in seconds. It alone decides when the cinematic finishes,
        /// whether or not tweens are still running.
        /// </summary>
        private float m_duration;

        private bool m_bFinished;
        public bool finished { get { return m_bFinished; } }

        public AnimationStage(BelleroGroup _mainLayer)
        {
            m_mainLayer = _mainLayer;
            m_tweenManager = new TweenManager();
            
            // 40 is only the starting capacity; the dictionary grows past it.
            m_itemsImg = new Dictionary<string, BelleroStageImageItem>(40);
        }

        public void load(string _filename)
        {
            // Reloading removes the previous items and the fade sprite from the main layer and
            // clears all queued tweens before anything new is created.
            if (m_bLoaded )
            {
                _unload();
            }

            // Create the fadeInOutDummy
            m_fadeInOutItem = new FlxSprite();
            // The sprite is 2 pixels wider and taller than the screen, for example 1282x722 on a
            // 1280x720 screen.
            m_fadeInOutItem.createGraphic((int)FlxG.width + 2, (int)FlxG.height + 2, Color.Black);
            // A zero scroll factor keeps the fade sprite fixed on screen whatever the camera does.
            m_fadeInOutItem.scrollFactor = Vector2.Zero;
            m_fadeInOutItem.UseRounding = false;
            // The sprite starts fully transparent and stays that way until a FadeIn or FadeOut
            // event uses it.
            m_fadeInOutItem.alpha = 0;
            
            m_bFinished = false;
            XDocument doc = null;
            doc = FlxG.Content.Load<XDocument>("bellero/cinematics/" + _filename);
            _load(doc);


            // The fade sprite is added after all the stage items, so it comes after them in the
            // main layer's member order.
            m_mainLayer.add(m_fadeInOutItem);
        }

        protected void _unload()
        {
            foreach (KeyValuePair<string, BelleroStageImageItem> pair in m_itemsImg)
            {
                m_mainLayer.remove(pair.Value);
            }
            m_mainLayer.remove(m_fadeInOutItem);
            m_itemsImg.Clear();
            m_tweenManager.Clear();
            m_bLoaded = false;
        }

        protected void _load(XDocument _doc)
        {
            if (_doc != null)
            {
                // First() throws InvalidOperationException when there is no Cinematic element.
                // Unlike timeline errors, this is not caught here. The version attribute is
                // required as well.
                XElement elemRoot = _doc.Descendants("Cinematic").First();
                m_version = Convert.ToSingle(elemRoot.Attribute("version").Value);
                _loadStageItems(elemRoot);
                _loadStageTimeline(elemRoot);
                // This is still set when the timeline stopped early inside its catch, so a partly
                // parsed cinematic is treated as loaded.
                m_bLoaded = true;
            }
        }

        protected void _loadStageItems(XElement _elemCinematic)
        {
            XElement elemStageItems = _elemCinematic.Descendants("StageItems").First();
            foreach (XElement stageItem in elemStageItems.Descendants("StageItem"))
            {
                string type = stageItem.Attribute("type").Value;
                string friendlyName = stageItem.Attribute("friendly").Value;

                // A StageItem whose type is not img, rect or text is skipped without error.
                if(type == "img")
                {
                    _loadImgStageItem(friendlyName, stageItem);
                }
                else if(type == "rect")
                {
                    _loadRect(friendlyName, stageItem);
                }
                else if (type == "text")
                {
                    _loadTextStageItem(friendlyName, stageItem);
                }
                
            }
        }

        protected void _loadRect(string _friendly, XElement _stageItem)
        {
            // w and h are fractions of the screen. For example, w="0.5" on a 1280-wide screen
            // gives 640.
            float w = FlxG.width * Convert.ToSingle(_stageItem.Attribute("w").Value);
            float h = FlxG.height * Convert.ToSingle(_stageItem.Attribute("h").Value);

            BelleroStageImageItem item = new BelleroStageImageItem(w, h, _getColorAttribute(_stageItem, "c"));
            _commonGraphicalItemLoad(ref item, _friendly, _stageItem);
        }

        protected void _loadImgStageItem(string _friendly, XElement _stageItem)
        {
            BelleroStageImageItem item = new BelleroStageImageItem( _stageItem.Attribute("content").Value);
            _commonGraphicalItemLoad(ref item, _friendly, _stageItem);
        }
        
        protected void _loadTextStageItem(string _friendly, XElement _stageItem)
        {
            // The text is looked up by its id in the text database. The c and interline attributes
            // are required for text items.
            BelleroStageImageItem item = new BelleroStageImageItem( Managers.BTM.TextDataBase.Instance.getText(_stageItem.Attribute("id").Value), _getColorAttribute(_stageItem, "c"), Convert.ToSingle(_stageItem.Attribute("interline").Value));
            _commonGraphicalItemLoad(ref item, _friendly, _stageItem);

            XAttribute shadColorAttrib = _stageItem.Attribute("sc");
            XAttribute shadOffsetAttrib = _stageItem.Attribute("soff");
            // A shadow is applied only when sc is present. soff is optional and defaults to an
            // offset of 1.
            if( shadColorAttrib != null)
            {
                float shadOffset = shadOffsetAttrib != null ? Convert.ToSingle(shadOffsetAttrib.Value) : 1.0f;
                item.updateShadowColor(_getColorAttribute(shadColorAttrib), shadOffset);
            }
        }
        
        /// <summary>
        /// x and y are screen fractions and default to the screen centre; for example, x="0.25" on
        /// a 1280-wide screen gives 320. s sets both scale axes and wins over sx/sy, and sx/sy
        /// count only when both are present. Alpha and scale default to 1.
        /// </summary>
        protected void _commonGraphicalItemLoad(ref BelleroStageImageItem imageItem, string _friendly, XElement _stageItem)
        {
            XAttribute posXAttrib = _stageItem.Attribute("x");
            XAttribute posYAttrib = _stageItem.Attribute("y");
            XAttribute scaleAttrib = _stageItem.Attribute("s");
            XAttribute alphaAttrib = _stageItem.Attribute("a");
            XAttribute colorAttrib = _stageItem.Attribute("c");

            XAttribute scaleXAttrib = _stageItem.Attribute("sx");
            XAttribute scaleYAttrib = _stageItem.Attribute("sy");

            float x, y;

            float scaleX = 1.0f, scaleY = 1.0f, alpha = 1.0f;

            if(posXAttrib != null)
            {
                x = Convert.ToSingle(posXAttrib.Value);
                x *= FlxG.width;
            }
            else
            {
                x = FlxG.width * 0.5f;
            }

            if(posYAttrib != null)
            {
                y = Convert.ToSingle(posYAttrib.Value);
                y *= FlxG.height;
            }
            else
            {
                y = FlxG.height * 0.5f;
            }

            if(alphaAttrib != null)
            {
                alpha = Convert.ToSingle(alphaAttrib.Value);
            }

            if(scaleAttrib != null)
            {
                scaleX = Convert.ToSingle(scaleAttrib.Value);
                scaleY = scaleX;
            }
            else if( scaleXAttrib != null && scaleYAttrib != null)
            {
                scaleX = Convert.ToSingle(scaleXAttrib.Value);
                scaleY = Convert.ToSingle(scaleYAttrib.Value);
            }

            if (colorAttrib != null)
            {

                Color tmp = _getColorAttribute(colorAttrib);
                
                // Bytes are scaled to 0..1 for the tween color. For example, "255,128,0" becomes
                // 1, about 0.502, and 0.
                imageItem.TweenColor((float)tmp.R/255.0f, (float)tmp.G / 255.0f, (float)tmp.B / 255.0f);

            }
            
            imageItem.TweenPosition(x, y);
            imageItem.TweenAlpha(alpha);
            imageItem.TweenScale(scaleX, scaleY);

            // A repeated friendly name replaces the dictionary entry, but both items stay on the
            // main layer. Only the later one can then be targeted by events or removed on unload.
            m_itemsImg[_friendly] = imageItem;
            
            
            m_mainLayer.add(imageItem);   
        }



        /// <summary>
        /// Any exception while reading events ends the loop silently. Events queued before the
        /// failure stay scheduled, and the rest are dropped.
        /// </summary>
        protected void _loadStageTimeline(XElement _elemCinematic)
        {
            try
            {
                XElement elemCinematicTimeline = _elemCinematic.Descendants("Timeline").First();
                m_duration = Convert.ToSingle(elemCinematicTimeline.Attribute("duration").Value);

                float start;
                float tweenDur;
                string eventTypeStr, targetStr;
                float rawX, rawY;
                float scaleX, scaleY, alphaVal;
                XAttribute targetAttrib, durationAttrib, attrib2;
                // Holds the start time of the most recent absolute event, which is the base for
                // relative events.
                float timeSpan = 0;
                XAttribute attrScale, attrScaleX, attrScaleY;

                foreach (XElement elem in elemCinematicTimeline.Descendants("Event"))
                {
                    eventTypeStr = elem.Attribute("type").Value;
                    attrib2 = elem.Attribute("relative");
                    targetAttrib = elem.Attribute("target");
                    targetStr = targetAttrib != null ? targetAttrib.Value : null;
                    start = Convert.ToSingle(elem.Attribute("start").Value);
                    // Relative starts are offsets from the last absolute start, not chained to
                    // each other. For example, absolute start 2, then relative 1.5 gives 3.5, then
                    // relative 0.5 gives 2.5.
                    if (attrib2 != null && attrib2.Value == "1")
                    {
                        start += timeSpan;
                    }
                    else
                    {
                        timeSpan = start;
                    }
                    durationAttrib = elem.Attribute("duration");
                    // A missing duration gives a zero-length tween.
                    tweenDur = durationAttrib != null ? Convert.ToSingle(elem.Attribute("duration").Value) : 0.0f;


                    
                    switch (EventTypeFromString[eventTypeStr] )
                    {
                        case eEventType.MoveTo:
                            rawX = Convert.ToSingle(elem.Attribute("x").Value) * FlxG.width;
                            rawY = Convert.ToSingle(elem.Attribute("y").Value) * FlxG.height;

                            // x and y are screen fractions like the item positions. A target that
                            // is missing from the file or unknown throws, and the catch above
                            // stops parsing there.
                            m_tweenManager.ToPosition( m_itemsImg[targetStr], new Vector2( rawX, rawY), tweenDur, _getEaseType(elem), start, null);
                            break;
                        case eEventType.ScaleTo:
                            // With no s and without both sx and sy, the target scales to 1,1. This
                            // differs from item loading, where the item simply keeps its defaults.
                            attrScale = elem.Attribute("s");
                            if (attrScale != null)
                            {
                                scaleX = Convert.ToSingle(attrScale.Value);
                                scaleY = scaleX;
                            }
                            else
                            {
                                attrScaleX = elem.Attribute("sx");
                                attrScaleY = elem.Attribute("sy");
                                if( attrScaleX != null && attrScaleY != null)
                                {
                                    scaleX = Convert.ToSingle(elem.Attribute("sx").Value);
                                    scaleY = Convert.ToSingle(elem.Attribute("sy").Value);
                                }else
                                {
                                    scaleX = 1.0f;
                                    scaleY = 1.0f;
                                }
                            }

                            m_tweenManager.ToScale(m_itemsImg[targetStr], new Vector2(scaleX, scaleY), tweenDur, _getEaseType(elem), start, null);

                            break;
                        case eEventType.AlphaTo:
                            // AlphaTo and AngleTo both read the a attribute, and AngleTo reuses
                            // alphaVal for the angle. Only these two event types take a loop mode.
                            alphaVal = Convert.ToSingle(elem.Attribute("a").Value);
                            m_tweenManager.ToAlpha(m_itemsImg[targetStr], alphaVal, tweenDur, _getEaseType(elem), start, _getLoopType(elem));
                            break;
                        case eEventType.AngleTo:
                            alphaVal = Convert.ToSingle(elem.Attribute("a").Value);
                            m_tweenManager.ToAngle(m_itemsImg[targetStr], alphaVal, tweenDur, _getEaseType(elem), start, _getLoopType(elem));
                            break;
                        case eEventType.ColorTo:
                            // ColorTo always uses in-out sine easing and ignores any ease
                            // attribute.
                            m_tweenManager.ToColor(m_itemsImg[targetStr], _getColorAttributeVector3(elem, "c"), tweenDur, EaseType.EASE_INOUTSIN, start, null);
                            break;
                        case eEventType.FadeIn:
                            // Both fade events use the shared fade sprite; the boolean is true for
                            // FadeIn and false for FadeOut.
                            m_tweenManager.Fade(m_fadeInOutItem, tweenDur, _getColorAttribute(elem, "color"), true, start);
                            break;
                        case eEventType.FadeOut:
                            m_tweenManager.Fade(m_fadeInOutItem, tweenDur, _getColorAttribute(elem, "color"), false, start);
                            break;
                        case eEventType.Flash: 
                            m_tweenManager.Flash(tweenDur, _getColorAttribute(elem, "color"), start);
                            break;
                        case eEventType.PlayTracks :
                            // Both track attributes must exist. An empty value is passed on as
                            // null for that track.
                            XAttribute track1Attrib = elem.Attribute("track1OrNil");
                            XAttribute track2Attrib = elem.Attribute("track2OrNil");
                            string track1Id =  track1Attrib.Value.Length > 0 ? track1Attrib.Value : null;
                            string track2Id =  track2Attrib.Value.Length > 0 ? track2Attrib.Value : null; 
                            m_tweenManager.TriggerTracks(track1Id, track2Id, tweenDur, start);
                            break;
                        case eEventType.PlaySound :
                            XAttribute attrib = elem.Attribute("soundId");
                            string soundId = attrib.Value;
                            m_tweenManager.TriggerSound(soundId, start);
                            break;
                    }
                }
            }catch(Exception)
            {

            }
        }

        /// <summary>
        /// With no ease attribute, the ease defaults to in-out sine.
        /// </summary>
        protected EaseType _getEaseType(XElement _elem)
        {
            XAttribute easeTag = _elem.Attribute("ease");
            if (easeTag != null)
            {
                return EaseTypeFromString[easeTag.Value];
            }

            return EaseType.EASE_INOUTSIN;
        }

        /// <summary>
        /// l means Loop and p means PingPong. Any other value, or no attribute at all, gives None.
        /// </summary>
        protected LoopType _getLoopType(XElement _elem)
        {
            XAttribute attrib = _elem.Attribute("loop");
            if( attrib != null )
            {
                if( attrib.Value == "l")
                    return LoopType.Loop;
                else if( attrib.Value == "p")
                    return LoopType.PingPong;
            }

            return LoopType.None;
        }

        protected Vector3 _getColorAttributeVector3(XElement _elem, string _attribName)
        {
            return _getColorAttributeVector3(_elem.Attribute(_attribName));
        }

        /// <summary>
        /// Parses "r,g,b" bytes into 0..1 channels. For example, "255,0,0" gives (1,0,0).
        /// </summary>
        protected Vector3 _getColorAttributeVector3(XAttribute _attrib)
        {
            string colorStr = _attrib.Value;
            string[] colorVal = colorStr.Split(',');
            int r = Convert.ToInt32(colorVal[0]);
            int g = Convert.ToInt32(colorVal[1]);
            int b = Convert.ToInt32(colorVal[2]);

            return new Vector3((float)r / 255.0f, (float)g / 255.0f, (float)b / 255.0f); 
        }

        protected Color _getColorAttribute(XElement _elem, string _attribName)
        {
            return _getColorAttribute(_elem.Attribute(_attribName));
        }

        /// <summary>
        /// Same "r,g,b" format, kept as bytes with alpha fixed at 255.
        /// </summary>
        protected Color _getColorAttribute(XAttribute _attrib)
        {
            string colorStr = _attrib.Value;
            string[] colorVal = colorStr.Split(',');
            int r = Convert.ToInt32(colorVal[0]);
            int g = Convert.ToInt32(colorVal[1]);
            int b = Convert.ToInt32(colorVal[2]);

            return new Color(r, g, b, 255);
        }


        public void update()
        {
            if (!finished && m_bLoaded)
            {
                if (!m_bStepByStep || m_bTickThisFrame)
                {
                    m_bTickThisFrame = false;
                    m_tweenManager.update();

                    // The duration only drops on ticked frames, so pausing ticks pauses the
                    // countdown. At 1/60 second per tick, a 3-second timeline needs about 181
                    // ticks to drop below zero.
                    m_duration -= FlxG.elapsed;
                }

                // This is checked every frame, even when no tick happened.
                if (m_duration < 0.0f)
                {
                    m_bFinished = true;
                }
            }
        }
    }
}

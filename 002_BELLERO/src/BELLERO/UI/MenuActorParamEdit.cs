/*
 * Shows an on-screen overlay that steps through every editable parameter of an actor's behaviours,
 * one at a time, and lets the user retype each value from the keyboard. tweakActor builds a flat
 * list of behaviour index, type code and name entries, then opens the overlay at the first entry.
 * update, called each frame, routes the keys: Tab closes the overlay, Enter writes the typed text
 * into the current parameter and moves on, and other keys edit the value text. After the last
 * entry the actor is notified once and the overlay hides. The type codes 0, 1 and 2 stand for int,
 * float and string throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.flixel;
using Microsoft.Xna.Framework.Input;
using BELLERO.Util;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;



namespace BELLERO.UI
{
    class MenuActorParamEdit
    {
        private bool m_bVisible = false;

        /// <summary>
        /// update does nothing while this is false.
        /// </summary>
        public bool Visible { get { return m_bVisible; } }

        private FlxGroup m_layer = null;

        /// <summary>
        /// m_index is the position in the actor's Behaviours list, m_type the type code (0 int, 1
        /// float, 2 string) and m_name the parameter key.
        /// </summary>
        private struct EditParam { public int m_index; public int m_type; public string m_name; };

        private Actor m_tweakingActor = null;


        /// <summary>
        /// Ordered behaviour by behaviour, and within each behaviour ints, then floats, then
        /// strings; m_behaviourParamId indexes into this list.
        /// </summary>
        private List<EditParam> m_listBehaviourParams = new List<EditParam>();

        private FlxSprite m_background = null;
        private FlxText m_title = null;
        private FlxText m_progression  = null;
        private FlxText m_paramId = null;
        private FlxText m_paramValue = null;
        private FlxText m_paramDesc = null;
        /// <summary>
        /// Count of all behaviours on the actor, including those without parameters, shown as the
        /// denominator in the progression line.
        /// </summary>
        private int m_behaviourCount = 0;
        private int m_behaviourParamId = 0;
        /// <summary>
        /// While true, the next digit typed replaces the whole shown value instead of being
        /// appended to it; a digit, a minus or backspace clears it.
        /// </summary>
        private bool m_bEraseValue = true;


        /// <summary>
        /// Builds every widget into the given layer and starts hidden; tweakActor is what opens the
        /// overlay.
        /// </summary>
        public MenuActorParamEdit(FlxGroup _layer)
        {
            m_layer = _layer;
            _buildMenu();
            _showHide(false);
        }

        protected void _buildMenu()
        {
            m_background = new FlxSprite();
            // A full-screen black rectangle at 60% alpha dims the level behind the texts, and a
            // zero scrollFactor keeps each element fixed on screen while the camera moves.
            m_background.createGraphic((int)FlxG.width, (int)FlxG.height, Color.Black);
            m_background.scrollFactor = Vector2.Zero;
            m_background.alpha = 0.6f;

            // Lines start at the vertical middle of the screen and are stacked 20 pixels apart:
            // title, progression, id, value, then description.
            float y = FlxG.height*0.5f;
            m_title = new FlxText(0f, y, FlxG.width);
            m_title.scrollFactor = Vector2.Zero;
            m_title.text = "Title";
            y += 20.0f;

            m_progression = new FlxText(0f, y, FlxG.width);
            m_progression.scrollFactor = Vector2.Zero;
            m_progression.text = "Progression";
            y += 20.0f;

            m_paramId = new FlxText(0f, y, FlxG.width);
            m_paramId.scrollFactor = Vector2.Zero;
            m_paramId.text = "ParamId";
            y += 20f;


            m_paramValue = new FlxText(0, y, FlxG.width);
            m_paramValue.scrollFactor = Vector2.Zero;
            m_paramValue.text = "ParamValue";
            y += 20f;

            m_paramDesc = new FlxText(0f, y, FlxG.width);
            m_paramDesc.scrollFactor = Vector2.Zero;
            m_paramDesc.text = "ParamDesc";

            m_layer.add(m_background);
            m_layer.add(m_progression);
            m_layer.add(m_paramId);
            m_layer.add(m_paramValue);
            m_layer.add(m_paramDesc);
        }

        protected void _showHide(bool _bVisible)
        {
            m_bVisible = _bVisible;
            m_background.visible = _bVisible;
            m_progression.visible = _bVisible;
            m_paramId.visible = _bVisible;
            m_paramValue.visible = _bVisible;
            m_paramDesc.visible = _bVisible;
        }



        /// <summary>
        /// An actor without editable behaviour parameters gets a red flash and the menu stays
        /// hidden; m_tweakingActor is still replaced.
        /// </summary>
        public void tweakActor(Actor _actor)
        {
            m_tweakingActor = _actor;
            m_bEraseValue = true;

            if (m_tweakingActor.HasBehavioursParams)
            {
                m_behaviourCount = _actor.Behaviours.Count;
                _initBehaviourParamList();
            }

            // The list is only rebuilt when the actor has parameters; the count test also catches
            // an actor whose parameters are all non-editable, which leaves the list empty.
            if (m_tweakingActor.HasBehavioursParams && m_listBehaviourParams.Count > 0)
            {
                _updateTexts();
                _showHide(true);
            }
            else
            {
                FlxG.flash.start(Color.Red);
                _showHide(false);
            }
        }

        protected void _updateTexts()
        {
            // Example: with three entries and m_behaviourParamId at 1, on the first of two
            // behaviours, the progression reads "Behaviour <id> (behaviour 1/2) (param 2/3)"; both
            // counters are shown one-based.
            int l_behaviourIndex = m_listBehaviourParams[m_behaviourParamId].m_index;
            string l_behaviourParamsProgression;
            l_behaviourParamsProgression = " (param " + (m_behaviourParamId + 1) + "/" + m_listBehaviourParams.Count + ")";

            m_title.text = "Edit params for " + m_tweakingActor.FriendlyName;

            m_progression.text = "Behaviour " + m_tweakingActor.Behaviours[l_behaviourIndex].Id + " (behaviour " + (l_behaviourIndex + 1).ToString() + "/" + m_behaviourCount + ")" + l_behaviourParamsProgression;

            if (m_behaviourParamId < m_listBehaviourParams.Count)
            {

                m_paramId.text = "<"+_getTypeStringDependingTypeId(m_listBehaviourParams[m_behaviourParamId].m_type) + "> " + m_listBehaviourParams[m_behaviourParamId].m_name;

                // The stored value becomes the starting text of the edit field, so pressing Enter
                // without typing submits this text unchanged.
                m_paramValue.text = _getParamValueDependingTypeId(l_behaviourIndex, m_listBehaviourParams[m_behaviourParamId].m_type, m_listBehaviourParams[m_behaviourParamId].m_name);

                m_paramDesc.text = "Desc: " + _getParamDescription(l_behaviourIndex, m_listBehaviourParams[m_behaviourParamId].m_name);
            }
        }

        protected void _validateCurrentParams()
        {
            // Passes the raw edit text; parsing and the check that skips unchanged values happen
            // in the setter below.
            _setParamValueDependingTypeId(m_listBehaviourParams[m_behaviourParamId].m_index, m_listBehaviourParams[m_behaviourParamId].m_type, m_listBehaviourParams[m_behaviourParamId].m_name, m_paramValue.text);
        }

        protected string _getParamDescription(int _behaviourID, string _paramId)
        {
            return m_tweakingActor.Behaviours[_behaviourID].getParameterDescription(_paramId);
        }
        /// <summary>
        /// Formats the stored value according to the type code; an unknown code yields the text
        /// "error" instead of throwing.
        /// </summary>
        protected string _getParamValueDependingTypeId(int _behaviourIndex, int _typeId, string _paramId)
        {
            if (_typeId == 0)
            {
                return(m_tweakingActor.Behaviours[_behaviourIndex].getIntParameter(_paramId).ToString());
            }
            else if (_typeId == 1)
            {
                return (m_tweakingActor.Behaviours[_behaviourIndex].getFloatParameter(_paramId).ToString());
            }
            else if (_typeId == 2)
            {
                return (m_tweakingActor.Behaviours[_behaviourIndex].getStringParameter(_paramId));
            }
            return "error";
        }

        /// <summary>
        /// Each setter runs only when the typed value differs from the stored one. A number that
        /// does not parse, such as "" or "-", leaves the parameter as it was.
        /// </summary>
        protected void _setParamValueDependingTypeId(int _behaviourId, int _typeId, string _paramId, string _paramValue)
        {
            if (_typeId == 0)
            {
                var l_curVal = m_tweakingActor.Behaviours[_behaviourId].getIntParameter(_paramId);
                int l_newVal;
                if(int.TryParse(_paramValue, out l_newVal) && l_curVal != l_newVal)
                {
                    m_tweakingActor.Behaviours[_behaviourId].setIntParameter(_paramId, l_newVal);
                }
            }
            if (_typeId == 1)
            {
                var l_curVal = m_tweakingActor.Behaviours[_behaviourId].getFloatParameter(_paramId);
                float l_newVal;
                if(float.TryParse(_paramValue, out l_newVal) && l_curVal != l_newVal)
                {
                    m_tweakingActor.Behaviours[_behaviourId].setFloatParameter(_paramId, l_newVal);
                }
            }
            // The strings are compared by value, so retyping the same text does not call the
            // setter.
            if (_typeId == 2)
            {
                var l_curVal = m_tweakingActor.Behaviours[_behaviourId].getStringParameter(_paramId);
                var l_newVal = _paramValue;
                if (l_curVal != l_newVal)
                {
                    m_tweakingActor.Behaviours[_behaviourId].setStringParameter(_paramId, l_newVal);
                }
            }
        }

        /// <summary>
        /// Gives the label shown in angle brackets before the parameter name, such as
        /// "&lt;float&gt; FadeInTime"; an unknown code shows "none".
        /// </summary>
        protected string _getTypeStringDependingTypeId(int _typeId)
        {
            if (_typeId == 0)
            {
                return ("int");
            }
            else if (_typeId == 1)
            {
                return ("float");
            }
            else if (_typeId == 2)
            {
                return ("string");
            }
            return "none";
        }

        protected void _initBehaviourParamList()
        {

            // Cleared first, so entries from the previously tweaked actor do not remain.
            m_listBehaviourParams.Clear();
            for (int l_behaviourIndex = 0; l_behaviourIndex < m_tweakingActor.Behaviours.Count; l_behaviourIndex++)
            {
                Behaviour p_behaviour = m_tweakingActor.Behaviours[l_behaviourIndex];

                if (p_behaviour.HasParam)
                {
                    // EditParam is a struct, so each Add stores a copy, and reusing this one
                    // variable for every entry leaves the entries already added unchanged.
                    EditParam myParam;

                    if (p_behaviour.IntParamsDictionary != null)
                    {
                        foreach (KeyValuePair<string, BehaviourParameter<int> > item in p_behaviour.IntParamsDictionary)
                        {
                            var paramValueContainer = item.Value;
                            // Only parameters whose container reports isEditable get an entry.
                            if (paramValueContainer.isEditable())
                            {
                                myParam.m_index = l_behaviourIndex;
                                myParam.m_type = 0;
                                myParam.m_name = item.Key;
                                m_listBehaviourParams.Add(myParam);
                            }

                        }
                    }

                    if (p_behaviour.FloatParamsDictionary != null)
                    {
                        foreach (KeyValuePair<string, BehaviourParameter<float>> item in p_behaviour.FloatParamsDictionary)
                        {
                            var paramValueContainer = item.Value;
                            if (paramValueContainer.isEditable())
                            {
                                myParam.m_index = l_behaviourIndex;
                                myParam.m_type = 1;
                                myParam.m_name = item.Key;
                                m_listBehaviourParams.Add(myParam);
                            }
                        }

                    }

                    if (p_behaviour.StringParamsDictionary != null)
                    {
                        foreach (KeyValuePair<string, BehaviourParameter<string>> item in p_behaviour.StringParamsDictionary)
                        {
                            var paramValueContainer = item.Value;
                            if (paramValueContainer.isEditable())
                            {
                                myParam.m_index = l_behaviourIndex;
                                myParam.m_type = 2;
                                myParam.m_name = item.Key;
                                m_listBehaviourParams.Add(myParam);
                            }
                        }
                    }

                    // Reset here so editing restarts at the first entry of the rebuilt list; when
                    // no behaviour has parameters the list stays empty and tweakActor keeps the
                    // overlay closed.
                    m_behaviourParamId = 0;
                }
            }
        }

        public void update()
        {

            if (Visible)
            {
                // Tab closes without writing the typed text and without notifying the actor;
                // parameters already committed by earlier Enter presses stay set.
                if (InputManager.IsNewKeyPress(Keys.Tab))
                {
                    FlxG.flash.start(Color.White);
                    _showHide(false);
                }
                else
                {
                    if (InputManager.IsNewKeyPress(Keys.Enter))
                    {
                        //push param at index compteur in curBehaviour
                        _validateCurrentParams();

                        //go to next param
                        m_behaviourParamId++;
                        m_bEraseValue = true;

                        // Example: with three entries, the third Enter takes the index to 3, which
                        // ends the list.
                        if (m_behaviourParamId < m_listBehaviourParams.Count)
                        {
                            _updateTexts();
                        }
                        else
                        {
                            // Called once, after the last parameter has been written, rather than
                            // after each one.
                            m_tweakingActor.notifyBehavioursParameterChanges();
                            _showHide(false);
                            //close menu
                        }
                    }
                    else
                    {
                        _handleInputDependingParamType();
                    }
                }
            }
        }
       
         protected void  _handleInputDependingParamType()
        {
            // Indexes the list before any key is checked; this is reached only while the overlay
            // is visible, and it is only made visible with a non-empty list and an index inside
            // it.
            int l_type = m_listBehaviourParams[m_behaviourParamId].m_type;

            // Backspace works for every type and turns off replace-on-first-digit, so the user can
            // trim the shown value and keep the rest. Example: "120" becomes "12", and typing 5
            // then gives "125".
            if (InputManager.IsNewKeyPress(Keys.Back))
            {
                m_bEraseValue = false;

                if (m_paramValue.text.Length > 0)
                {
                    m_paramValue.text = m_paramValue.text.Substring(0, m_paramValue.text.Length - 1);
                }
            }
            else
            {
                if (l_type == 0) //int
                {
                    _handleIntegerTyping();
                }
                else if (l_type == 1)
                {
                    _handleFloatTyping();
                }
                else if (l_type == 2)
                {
                    _handleStringTyping();
                }
            }
        }

        protected void _handleIntegerTyping()
        {
            int l_newKeyPressed = 0;
            if (InputManager.IsNewIntergerKeyPress(out l_newKeyPressed))
            {
                // Example: with "12" shown and the erase flag set, typing 3 gives "3", and typing
                // 4 after it gives "34".
                _updateEraseFlag();

                m_paramValue.text += l_newKeyPressed.ToString();
            }
            else if (InputManager.IsNewMinusKeyPress())
            {
                // Minus restarts the value as a lone sign, so a negative number must be typed sign
                // first; the digits after it are appended.
                m_paramValue.text = "-";
                m_bEraseValue = false;
            }
        }

        protected void _handleFloatTyping()
        {
            int l_newKeyPressed = 0;
            if (InputManager.IsNewIntergerKeyPress(out l_newKeyPressed))
            {
                _updateEraseFlag();

                m_paramValue.text += l_newKeyPressed.ToString();
            }
            else if (InputManager.IsNewMinusKeyPress())
            {
                m_paramValue.text = "-";
                m_bEraseValue = false;
            }
            else if(InputManager.IsNewFloatDotKeyPress())
            {
                // A dot is added only to non-empty text that has none yet, so "" stays "", "-"
                // becomes "-." and "1.5" stays as it is; the erase flag is not changed here.
                if (m_paramValue.text.Length > 0)
                {
                    if (!m_paramValue.text.Contains('.'))
                    {
                        m_paramValue.text += ".";
                    }
                }
            }
        }

        /// <summary>
        /// String input never clears the shown value: letters and digits are always appended, so
        /// the old text can only be removed with backspace.
        /// </summary>
        protected void _handleStringTyping()
        {
            var l_char = InputManager.IsNewCharKeyPress();
            // '\0' means no character key was newly pressed, so digit keys are checked instead.
            if (l_char != '\0')
            {
                m_paramValue.text += l_char;
            }
            else
            {
                int l_newKeyPressed = 0;
                if (InputManager.IsNewIntergerKeyPress(out l_newKeyPressed))
                {
                    m_paramValue.text += l_newKeyPressed.ToString();
                }
            }
        }

        /// <summary>
        /// Clears the value at most once for each parameter, since the flag stays false until Enter
        /// or tweakActor sets it again.
        /// </summary>
        protected void _updateEraseFlag()
        {
            if (m_bEraseValue == true)
            {
                m_paramValue.text = "";
                m_bEraseValue = false;
            }
        }
    }
}

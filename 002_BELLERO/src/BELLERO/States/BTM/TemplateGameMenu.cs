/*
 * Abstract base for the game's menu screens. It builds a centred background, frame and logo, plus
 * up to four corner icons that each tie a gamepad button to an action and a label. Each update it
 * advances the tweens and polls the corner buttons, passing presses to hooks that subclasses
 * implement. It also runs a purchase flow: Guide message-box callbacks set flags that update then
 * consumes, a sign-in guide is shown if needed, and the buy icon is hidden once trial mode ends.
 * create() must run before the build helpers, and the frame and logo must be built before the
 * show, hide or tween helpers, which use m_logo without a null check.
 */
using System;
using org.flixel;
using BELLERO.Util;
using BELLERO.Tween;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BELLERO;
using BELLERO.Managers;
using BELLERO.Managers.BTM;
using BELLERO.BTM;

namespace BELLERO.States.BTM
{
    public abstract class TemplateGameMenu : FlxState
    {
        /// <summary>
        /// Same values as the mutable static corner positions declared further down.
        /// </summary>
        private const float ButtonIconLeftPosPercX_init = 0.08f;
        private const float ButtonIconRightPosPercX_init = 0.92f;
        private const float ButtonIconTopPosPercY_init = 0.12f;
        private const float ButtonIconBotPosPercY_init = 0.88f;

        /// <summary>
        /// Seconds spent in this state, summed from FlxG.elapsed in update. Button polling waits
        /// until this passes MinTimeInState, so a press that opened the menu does not also trigger
        /// it.
        /// </summary>
        protected float m_timeInState;
        /// <summary>
        /// While false, _checkButton ignores every press. _launchThanksMap clears it so no further
        /// action can fire during its fade.
        /// </summary>
        protected bool m_bLastEventProcessed = true;

        // Template
        // ================================

        private static float LogoScale = 1f;

        private static float MediumLogoScaleBeginTween = 0.2f;
        /// <summary>
        /// Logo centre as a fraction of screen size. At 1280x720 the medium layout puts the centre
        /// at (640, 144), and the community variant at (640, 108).
        /// </summary>
        private static float MediumLogoPosPercX = 0.5f;
        private static float MediumLogoPosPercY = 0.2f;
        private static float MediumLogoPosPercYCommunity = 0.15f;

        private static float TinyLogoScale = 0.5f;
        private static float TinyLogoPosPercX = 0.1f;
        private static float TinyLogoPosPercY = 0.1f;

        /// <summary>
        /// _tweenLogo swings the angle to LogoAngleMax in this many seconds, then ping-pongs
        /// between max and min.
        /// </summary>
        private static float LogoTimeToAngleMax = 3f;
        private static float LogoAngleMax = 1.5f;
        private static float LogoAngleMin = -1.5f;

        /// <summary>
        /// Corner icon centres as fractions of screen size. At 1280x720 the left-bottom icon is
        /// centred at (102.4, 633.6).
        /// </summary>
        private static float ButtonIconLeftPosPercX = 0.08f;
        private static float ButtonIconRightPosPercX = 0.92f;
        private static float ButtonIconTopPosPercY = 0.12f;
        private static float ButtonIconBotPosPercY = 0.88f;
        /// <summary>
        /// Scale for corner labels. Labels sit TextMarginOffsetBot below bottom icons, and
        /// TextMarginOffsetTop plus their own height above top icons.
        /// </summary>
        private static float TextScale = 2f;
        private static float TextMarginOffsetBot = 10f;
        private static float TextMarginOffsetTop = 35f;

        /// <summary>
        /// Minimum seconds in the state before any corner button is acted on.
        /// </summary>
        protected static float MinTimeInState = 0.1f;

        /// <summary>
        /// Logo layouts for _templateBuildFrameAndLogo. CenterBig has no case there, so it leaves
        /// the logo's position and scale as loadGraphic left them.
        /// </summary>
        protected enum eLogoPosition
        {
            CenterBig,
            CenterTopMedium,
            CenterTopMediumCommunity,
            LeftTiny
        }

        /// <summary>
        /// What a corner does when its gamepad button is pressed. _buildAndPositionate rewrites Buy
        /// to Share when the game is not in trial mode.
        /// </summary>
        protected enum eButtonAction
        {
            NoAction,
            Quit,
            Select,
            Return,
            Buy,
            Share,
            Login,
            ResetDefault,
            ResetSave,
        }

        /// <summary>
        /// Corner slot that decides where an icon and its label are placed.
        /// </summary>
        protected enum eTouchPosition
        {
            LeftBot,
            RightBot,
            RightTop,
            LeftTop
        }

        /// <summary>
        /// Created in create() and advanced once per update. Every alpha, scale and angle tween
        /// here goes through it.
        /// </summary>
        protected TweenManager m_tweenManager;

        /// <summary>
        /// Logo sprite. It is dereferenced without null checks by the show, hide and tween helpers,
        /// so _templateBuildFrameAndLogo must have run first.
        /// </summary>
        protected FlxSprite m_logo;
        protected FlxSprite m_background;
        protected FlxSprite m_frame;

        /// <summary>
        /// Each corner keeps four linked fields: icon sprite, action, gamepad button and label. The
        /// sprite and label stay null when the action is NoAction, and the helpers skip null
        /// sprites.
        /// </summary>
        protected FlxSprite m_buttonLeftTop;
        protected eButtonAction m_buttonLeftTopAction;
        protected Buttons m_buttonLeftTopButton;
        protected FlxText m_buttonLeftTopText;

        protected FlxSprite m_buttonRightTop;
        protected eButtonAction m_buttonRightTopAction;
        protected Buttons m_buttonRightTopButton;
        protected FlxText m_buttonRightTopText;

        protected FlxSprite m_buttonRightBot;
        protected eButtonAction m_buttonRightBotAction;
        protected Buttons m_buttonRightBotButton;
        protected FlxText m_buttonRightBotText;

        protected FlxSprite m_buttonLeftBot;
        protected eButtonAction m_buttonLeftBotAction;
        protected Buttons m_buttonLeftBotButton;
        protected FlxText m_buttonLeftBotText;

        /// <summary>
        /// Set after the marketplace opens or when trial mode ends. While it is set, update checks
        /// each frame and, once the game is no longer in trial, hides the right-top corner and
        /// calls _onThanks.
        /// </summary>
        protected bool m_bCheckBuy;
        /// <summary>
        /// Set by a message-box callback when the user accepts signing in. update then opens the
        /// sign-in guide once the Guide is no longer visible.
        /// </summary>
        protected bool m_bCheckBuyShowSignin;
        /// <summary>
        /// Set after the sign-in guide is shown. update waits for the Guide to close with the main
        /// controller logged in, then runs _onBuySelected again.
        /// </summary>
        protected bool m_bCheckBuySignin;
        /// <summary>
        /// Trial-mode value seen on the previous call to _trialModeJustEnded. It starts false, so a
        /// game already in full mode never reports a transition.
        /// </summary>
        protected bool m_bOldTrialModeFlag;

        /// <summary>
        /// Loads the background and centres it on screen. A zero scroll factor keeps it fixed
        /// whatever the camera does.
        /// </summary>
        protected void _templateBuildBackground()
        {
            m_background = new FlxSprite();
            m_background.loadGraphic(FlxG.Content.Load<Texture2D>("bellero/textures/cinematics/bg3"));
            m_background.x = FlxG.width * 0.5f - m_background.width * 0.5f;
            m_background.y = FlxG.height * 0.5f - m_background.height * 0.5f;
            m_background.scrollFactor = Vector2.Zero;
            add(m_background);
        }

        /// <summary>
        /// Hides every corner icon and label along with the logo, without touching alpha.
        /// </summary>
        protected void _templateHideAllButtons()
        {
            _manipulateAllButtons(true, false, false, 0);
        }

        protected void _templateShowAllButtons()
        {
            _manipulateAllButtons(true, true, false, 0);
        }

        /// <summary>
        /// Makes everything visible at alpha 0, ready for a fade-in tween.
        /// </summary>
        protected void _templateAllButtonsTransparent()
        {
            _manipulateAllButtons(true, true, true, 0);
        }

        /// <summary>
        /// Sets each existing corner icon, label and the logo to _alphaStart and tweens them to
        /// _alphaEnd over _time seconds. Corners with no icon are skipped, but the logo is
        /// required.
        /// </summary>
        protected void _tweenAlphaToButtons(float _alphaStart, float _alphaEnd, float _time)
        {
            _tweenAlphaToButton(ref m_buttonLeftTop, ref m_buttonLeftTopText, _alphaStart, _alphaEnd, _time, null, null);
            _tweenAlphaToButton(ref m_buttonRightTop, ref m_buttonRightTopText, _alphaStart, _alphaEnd, _time, null, null);
            _tweenAlphaToButton(ref m_buttonRightBot, ref m_buttonRightBotText, _alphaStart, _alphaEnd, _time, null, null);
            _tweenAlphaToButton(ref m_buttonLeftBot, ref m_buttonLeftBotText, _alphaStart, _alphaEnd, _time, null, null);

            m_logo.visible = true;
            m_logo.alpha = _alphaStart;
            m_tweenManager.ToAlpha(m_logo, _alphaEnd, _time);
        }

        /// <summary>
        /// Optionally starts the logo at LogoScale - 0.1 (0.9 when LogoScale is 1) and bounces it
        /// back to LogoScale over _timeScaleShake. Looped tweens on the logo are removed first so
        /// repeated calls do not stack angle loops. The second angle tween gets _timeScaleShake
        /// plus the first's 3-second duration, so it lines up with the end of the first swing. The
        /// full 3-unit swing over 6 seconds keeps the first swing's rate of 0.5 units per second.
        /// </summary>
        protected void _tweenLogo(bool _bScaleShake, float _timeScaleShake, bool _bAngleLoop)
        {
            if (_bScaleShake)
            {
                m_logo.scale = LogoScale - 0.1f;
                m_tweenManager.ToScale(m_logo, new Vector2(LogoScale), _timeScaleShake, EaseType.EASE_OUTBOUNCE);
            }

            m_tweenManager.RemoveTweenableLooped(m_logo);
            m_tweenManager.ToAngle(m_logo, LogoAngleMax, LogoTimeToAngleMax, EaseType.EASE_INOUTSIN, _timeScaleShake, null);
            m_tweenManager.ToAngle(m_logo, LogoAngleMin, LogoTimeToAngleMax * 2f, EaseType.EASE_INOUTSIN, _timeScaleShake + LogoTimeToAngleMax, LoopType.PingPong);
        }

        /// <summary>
        /// A null icon skips the whole corner, and a label is only tweened when its icon exists.
        /// Both are made visible first so a hidden corner can fade in.
        /// </summary>
        private void _tweenAlphaToButton(ref FlxSprite _button, ref FlxText _buttonText, float _alphaStart, float _alphaEnd, float _time, FlxText _buttonKeyboardTextOrNil, FlxSprite _iconKeyOrNil)
        {
            if (_button != null)
            {
                _button.visible = true;
                _button.alpha = _alphaStart;
                m_tweenManager.ToAlpha(_button, _alphaEnd, _time);

                if (_buttonText != null)
                {
                    _buttonText.visible = true;
                    _buttonText.alpha = _alphaStart;
                    m_tweenManager.ToAlpha(_buttonText, _alphaEnd, _time);
                }
            }
        }

        /// <summary>
        /// Visibility and alpha are each applied only when their flag is set, to all four corners
        /// and to the logo.
        /// </summary>
        private void _manipulateAllButtons(bool _changeVisibility, bool _bVisible, bool _changeAlpha, float _alpha)
        {
            _manipulateButton(_changeVisibility, _bVisible, _changeAlpha, _alpha, m_buttonLeftTop, m_buttonLeftTopText, null, null);
            _manipulateButton(_changeVisibility, _bVisible, _changeAlpha, _alpha, m_buttonRightTop, m_buttonRightTopText, null, null);
            _manipulateButton(_changeVisibility, _bVisible, _changeAlpha, _alpha, m_buttonRightBot, m_buttonRightBotText, null, null);
            _manipulateButton(_changeVisibility, _bVisible, _changeAlpha, _alpha, m_buttonLeftBot, m_buttonLeftBotText, null, null);

            if (_changeVisibility)
            {
                m_logo.visible = _bVisible;
            }

            if (_changeAlpha)
            {
                m_logo.alpha = _alpha;
            }
        }

        /// <summary>
        /// A null icon means the corner was never built, so nothing is changed. Labels follow their
        /// icon.
        /// </summary>
        private void _manipulateButton(bool _changeVisibility, bool _bVisible, bool _changeAlpha, float _alpha, FlxSprite _button, FlxText _buttonText, FlxText _buttonKeyboardTextOrNil, FlxSprite _iconKeyOrNil)
        {
            if (_button != null)
            {
                if (_changeVisibility)
                {
                    _button.visible = _bVisible;
                    if (_buttonText != null)
                    {
                        _buttonText.visible = _bVisible;
                    }
                }

                if (_changeAlpha)
                {
                    _button.alpha = _alpha;
                    if (_buttonText != null)
                    {
                        _buttonText.alpha = _alpha;
                    }
                }
            }
        }

        /// <summary>
        /// Centres the frame, then places the logo by layout, centring it on the given screen
        /// fractions. CenterTopMedium forces scale 1 rather than LogoScale, and LeftTiny uses 0.5.
        /// At 1280x720, LeftTiny centres the logo at (128, 72).
        /// </summary>
        protected void _templateBuildFrameAndLogo(eLogoPosition _logoPostion)
        {
            m_frame = new FlxSprite();
            m_frame.loadGraphic(FlxG.Content.Load<Texture2D>("bellero/textures/menus/menu_cadre"));
            m_frame.x = FlxG.width * 0.5f - m_frame.width * 0.5f;
            m_frame.y = FlxG.height * 0.5f - m_frame.height * 0.5f;
            m_frame.scrollFactor = Vector2.Zero;
            add(m_frame);

            m_logo = new FlxSprite();
            m_logo.loadGraphic(FlxG.Content.Load<Texture2D>("bellero/textures/menus/menu_logo"));
            m_logo.scrollFactor = Vector2.Zero;
            switch (_logoPostion)
            {
                case eLogoPosition.CenterTopMedium:
                    m_logo.x = FlxG.width * MediumLogoPosPercX - m_logo.width * 0.5f;
                    m_logo.y = FlxG.height * MediumLogoPosPercY - m_logo.height * 0.5f;
                    m_logo.scale = 1f;
                    break;
                case eLogoPosition.CenterTopMediumCommunity:
                    m_logo.x = FlxG.width * MediumLogoPosPercX - m_logo.width * 0.5f;
                    m_logo.y = FlxG.height * MediumLogoPosPercYCommunity - m_logo.height * 0.5f;
                    TemplateGameMenu.LogoScale = .8f;
                    m_logo.scale = TemplateGameMenu.LogoScale;
                    break;
                case eLogoPosition.LeftTiny:
                    m_logo.x = FlxG.width * TinyLogoPosPercX - m_logo.width * 0.5f;
                    m_logo.y = FlxG.height * TinyLogoPosPercY - m_logo.height * 0.5f;
                    m_logo.scale = TinyLogoScale;
                    break;
                default:
                    break;
            }
            add(m_logo);
        }

        /// <summary>
        /// Three-corner form that leaves the left-top corner empty.
        /// </summary>
        protected void _templateBuildCornerIcons(eButtonAction _leftBotIcon, eButtonAction _rightBotIcon, eButtonAction _rightTopIcon)
        {
            _templateBuildCornerIcons(eButtonAction.NoAction, _leftBotIcon, _rightBotIcon, _rightTopIcon);
        }

        /// <summary>
        /// Actions are stored before building because _buildAndPositionate takes them by ref and
        /// can change Buy to Share. The stored action is the one update later polls. A NoAction
        /// corner gets a null sprite and no label.
        /// </summary>
        protected void _templateBuildCornerIcons(eButtonAction _leftTopIcon, eButtonAction _leftBotIcon, eButtonAction _rightBotIcon, eButtonAction _rightTopIcon)
        {
            m_buttonLeftTopAction = _leftTopIcon;
            m_buttonRightTopAction = _rightTopIcon;
            m_buttonRightBotAction = _rightBotIcon;
            m_buttonLeftBotAction = _leftBotIcon;

            m_buttonLeftTop = _buildAndPositionate(ref m_buttonLeftTopAction, eTouchPosition.LeftTop, ref m_buttonLeftTopButton, ref m_buttonLeftTopText, null);
            m_buttonRightTop = _buildAndPositionate(ref m_buttonRightTopAction, eTouchPosition.RightTop, ref m_buttonRightTopButton, ref m_buttonRightTopText, null);
            m_buttonRightBot = _buildAndPositionate(ref m_buttonRightBotAction, eTouchPosition.RightBot, ref m_buttonRightBotButton, ref m_buttonRightBotText, null);
            m_buttonLeftBot = _buildAndPositionate(ref m_buttonLeftBotAction, eTouchPosition.LeftBot, ref m_buttonLeftBotButton, ref m_buttonLeftBotText, null);
        }

        /// <summary>
        /// A null string clears a label, and corners without a label are skipped. A right-top
        /// corner whose action ended up as Share always shows the localized share text and ignores
        /// the argument.
        /// </summary>
        protected void _templateChangeIconsTexts(string _leftTopIconTextOrNil, string _leftBotIconTextOrNil, string _rightBotIconTextOrNil, string _rightTopIconTextOrNil)
        {
            if (m_buttonLeftTopText != null)
            {
                m_buttonLeftTopText.text = _leftTopIconTextOrNil != null ? _leftTopIconTextOrNil : "";
            }
            if (m_buttonLeftBotText != null)
            {
                m_buttonLeftBotText.text = _leftBotIconTextOrNil != null ? _leftBotIconTextOrNil : "";
            }
            if (m_buttonRightTopText != null)
            {
                if (m_buttonRightTopAction == eButtonAction.Share)
                {
                    m_buttonRightTopText.text = BELLERO.Managers.BTM.TextDataBase.Instance.getText("TXT_SHARE_BTN");
                }
                else
                {
                    m_buttonRightTopText.text = _rightTopIconTextOrNil != null ? _rightTopIconTextOrNil : "";
                }
            }
            if (m_buttonRightBotText != null)
            {
                m_buttonRightBotText.text = _rightBotIconTextOrNil != null ? _rightBotIconTextOrNil : "";
            }
        }

        /// <summary>
        /// Three-label form that clears the left-top label.
        /// </summary>
        protected void _templateChangeIconsTexts(string _leftBotIconTextOrNil, string _rightBotIconTextOrNil, string _rightTopIconTextOrNil)
        {
            _templateChangeIconsTexts(null, _leftBotIconTextOrNil, _rightBotIconTextOrNil, _rightTopIconTextOrNil);
        }


        /// <summary>
        /// Maps an action to a palette animation and the gamepad button that triggers it. Buy,
        /// ResetSave and Share all use Y, and Login and ResetDefault both use X. For NoAction no
        /// icon is made, and _button and _buttonText keep whatever they held, which is harmless
        /// because NoAction is never polled. Bottom labels go below the icon: a 64-pixel icon at
        /// 720 height gets y 601.6 and its label y 675.6.
        /// </summary>
        protected FlxSprite _buildAndPositionate(ref eButtonAction _action, eTouchPosition _position, ref Buttons _button, ref FlxText _buttonText, FlxSprite _iconKeyOrNil)
        {
            FlxSprite icon = null;
            switch (_action)
            {
                case eButtonAction.Buy:
                    _button = Buttons.Y;
                    // In trial mode the corner stays a Buy action. Otherwise the same Y icon is
                    // kept but the action becomes Share.
                    if (Guide.IsTrialMode)
                    {
                        icon = ResourcesLibrary.Instance.InstanciateSprite("buttons_plalette");
                        icon.play("XBOX_Y");
                    }
                    else
                    {
                        icon = ResourcesLibrary.Instance.InstanciateSprite("buttons_plalette");
                        icon.play("XBOX_Y");
                        _action = eButtonAction.Share;
                    }
                    break;
                case eButtonAction.Quit:
                    icon = ResourcesLibrary.Instance.InstanciateSprite("buttons_plalette");
                    icon.play("XBOX_BACK");
                    _button = Buttons.Back;
                    break;
                case eButtonAction.Return:
                    icon = ResourcesLibrary.Instance.InstanciateSprite("buttons_plalette");
                    icon.play("XBOX_B");
                    _button = Buttons.B;
                    break;
                case eButtonAction.Select:
                    icon = ResourcesLibrary.Instance.InstanciateSprite("buttons_plalette");
                    icon.play("XBOX_A");
                    _button = Buttons.A;
                    break;
                case eButtonAction.Login:
                    icon = ResourcesLibrary.Instance.InstanciateSprite("buttons_plalette");
                    icon.play("XBOX_X");
                    _button = Buttons.X;
                    break;
                case eButtonAction.ResetDefault:
                    icon = ResourcesLibrary.Instance.InstanciateSprite("buttons_plalette");
                    icon.play("XBOX_X");
                    _button = Buttons.X;
                    break;
                case eButtonAction.ResetSave:
                    icon = ResourcesLibrary.Instance.InstanciateSprite("buttons_plalette");
                    icon.play("XBOX_Y");
                    _button = Buttons.Y;
                    break;
                case eButtonAction.NoAction:
                    break;
                default:
                    break;
            }

            if (icon != null)
            {
                // 50-pixel-wide label, centred on the icon below and empty until
                // _templateChangeIconsTexts fills it.
                _buttonText = new FlxText(0, 0, 50);
                _buttonText.UseShadow = false;
                _buttonText.alignment = FlxJustification.Center;
                _buttonText.color = Color.White;
                _buttonText.scale = TextScale;
                _buttonText.text = "";
                switch (_position)
                {
                    case eTouchPosition.LeftBot:
                        icon.x = FlxG.width * ButtonIconLeftPosPercX - icon.width * 0.5f;
                        icon.y = FlxG.height * ButtonIconBotPosPercY - icon.height * 0.5f;
                        _buttonText.y = icon.y + icon.height + TextMarginOffsetBot;

                        break;
                    case eTouchPosition.RightBot:
                        icon.x = FlxG.width * ButtonIconRightPosPercX - icon.width * 0.5f;
                        icon.y = FlxG.height * ButtonIconBotPosPercY - icon.height * 0.5f;
                        _buttonText.y = icon.y + icon.height + TextMarginOffsetBot;
                        break;
                    case eTouchPosition.RightTop:
                        icon.x = FlxG.width * ButtonIconRightPosPercX - icon.width * 0.5f;
                        icon.y = FlxG.height * ButtonIconTopPosPercY - icon.height * 0.5f;
                        _buttonText.y = icon.y - _buttonText.height - TextMarginOffsetTop;
                        break;
                    case eTouchPosition.LeftTop:
                        icon.x = FlxG.width * ButtonIconLeftPosPercX - icon.width * 0.5f;
                        icon.y = FlxG.height * ButtonIconTopPosPercY - icon.height * 0.5f;
                        _buttonText.y = icon.y - _buttonText.height - TextMarginOffsetTop;
                        break;
                    default:
                        break;
                }
            }

            if (icon != null)
	        {
                // Centres the label horizontally on the icon's centre. Both are fixed to the
                // screen and added to the state only when an icon exists.
                _buttonText.x = icon.x + icon.width * 0.5f - _buttonText.width * 0.5f;
                _buttonText.scrollFactor = Vector2.Zero;

                icon.scrollFactor = Vector2.Zero;

                add(icon);
                add(_buttonText);
	        }

            return icon;
        }

        /// <summary>
        /// Only creates the tween manager. Subclasses need this before any build or tween helper
        /// that touches m_tweenManager.
        /// </summary>
        public override void create()
        {
            m_tweenManager = new TweenManager();
        }

        /// <summary>
        /// Order per frame: advance the sign-in flow, detect the end of trial, advance tweens and
        /// time, then poll corner buttons.
        /// </summary>
        public override void update()
        {
            base.update();

            if (m_bCheckBuyShowSignin)
            {
                // Waits until the Guide is hidden before opening the sign-in guide, since the
                // message box that set the flag may still be closing.
                if (!Utility.GuideIsVisible)
                {
                    m_bCheckBuyShowSignin = false;
                    m_bCheckBuySignin = true;
                    BELLERO.Util.Utility.ShowSignInGuideNotBlocking();
                }
            }
            else if(m_bCheckBuySignin)
            {
                // Waiting to know if the user signed in
                if (!Utility.GuideIsVisible &&
                    BELLERO.Util.InputManager.IsMainControllerLoggedIn())
                {
                    // With the player now signed in, the buy flow restarts and reaches the
                    // marketplace checks.
                    m_bCheckBuySignin = false;
                    _onBuySelected();
                }
            }

            // Check if the trial mode as just been set to false by the system
            if (_trialModeJustEnded())
            {
                m_bCheckBuy = true; // maybe we have to hide buy icons
            }

            // If the full mode as just been unlocked, hide the buying icons
            if (m_bCheckBuy &&
                !Guide.IsTrialMode)
            {
                m_bCheckBuy = false;
                // Clears the action as well as hiding the corner, so _checkButton stops reacting
                // to its button.
                m_buttonRightTop.visible = false;
                m_buttonRightTopAction = eButtonAction.NoAction;
                m_buttonRightTopText.visible = false;
                _onThanks();
            }

            m_tweenManager.update();

            m_timeInState += FlxG.elapsed;

            // Some basic check
            if (m_timeInState > MinTimeInState)
            {
                // MinTimeInState is checked again inside _checkButton, so calls from subclasses
                // get the same guard.
                _checkButton(m_buttonLeftTopAction, m_buttonLeftTopButton, Keys.None);
                _checkButton(m_buttonRightTopAction, m_buttonRightTopButton, Keys.None);
                _checkButton(m_buttonRightBotAction, m_buttonRightBotButton, Keys.None);
                _checkButton(m_buttonLeftBotAction, m_buttonLeftBotButton, Keys.None);
            }
        }


        /// <summary>
        /// Returns true only on the call where trial mode flips from true to false. For example,
        /// the calls true, true, false, false return false, false, true, false. The flag is
        /// refreshed on both paths so the transition is reported once.
        /// </summary>
        protected bool _trialModeJustEnded()
        {
            // if the trial mode just ended
            if (m_bOldTrialModeFlag &&
                !Guide.IsTrialMode)
            {
                m_bOldTrialModeFlag = Guide.IsTrialMode;
                return true;
            }

            m_bOldTrialModeFlag = Guide.IsTrialMode;
            return false;
        }


        /// <summary>
        /// Acts only after MinTimeInState, while events are not blocked, on a fresh press of the
        /// corner's button, and only for corners with an action. Quit and Return both call
        /// _onReturnPressed, ResetDefault calls _onSelectPressed, and ResetSave calls _onThanks.
        /// </summary>
        protected void _checkButton(eButtonAction _action, Buttons _button, Keys _keyOrNone)
        {
            if (m_timeInState > MinTimeInState)
            {
                if (m_bLastEventProcessed)
                {

                    if (_action == eButtonAction.NoAction)
                    {
                        return;
                    }

                    if (InputManager.IsNewButtonPress(_button))
                    {
                        switch (_action)
                        {
                            case eButtonAction.Share:
                                bool error = false;

                                try
                                {
                                    // Shows sign-in if needed and opens the compose message only
                                    // when the main controller is logged in. Any exception
                                    // switches to a warning box, and a failure while showing that
                                    // box is swallowed so the menu keeps running.
                                    Utility.ShowSignInGuideIfneededNotBlocking();
                                    if (InputManager.IsMainControllerLoggedIn())
                                    {
                                        Guide.ShowComposeMessage(InputManager.PlayerIndex, TextDataBase.Instance.getText("TXT_SHARE"), null);
                                    }
                                }
                                catch (Exception)
                                {
                                    error = true;
                                }

                                if (error)
                                {
                                    try
                                    {
                                        Guide.BeginShowMessageBox("Share not available", "The current profile doesn't allow to share. Please sign in with a compatible profile (Xbox live)", new[] { "Ok" }, 0, MessageBoxIcon.Warning, null, null);
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                                break;
                            case eButtonAction.Return:
                                _onReturnPressed();
                                break;
                            case eButtonAction.Select:
                                _onSelectPressed();
                                break;
                            case eButtonAction.Quit:
                                _onReturnPressed();
                                break;
                            case eButtonAction.Buy:
                                _onBuySelected();
                                break;
                            case eButtonAction.Login:
                                _onLoginPressed();
                                break;
                            case eButtonAction.ResetDefault:
                                _onSelectPressed();
                                break;
                            case eButtonAction.ResetSave:
                                _onThanks();
                                break;
                        }
                    }
                }
            }
        }

        protected abstract void _onThanks();
        protected abstract void _onReturnPressed();
        protected abstract void _onSelectPressed();

        protected virtual void _onLoginPressed()
        {
        }

        /// <summary>
        /// Three branches. A player who is not signed in is asked to sign in, unless the Guide is
        /// already showing, in which case nothing happens. A profile that cannot use the
        /// marketplace is asked to change profile. Otherwise the marketplace opens and m_bCheckBuy
        /// makes update watch for the purchase. A failure to show either question returns to the
        /// main menu, and a failure to open the marketplace clears m_bCheckBuy.
        /// </summary>
        protected virtual void _onBuySelected()
        {
            if (!InputManager.IsMainControllerLoggedIn())
            {
                if (!Utility.GuideIsVisible)
                {
                    try
                    {
                        Guide.BeginShowMessageBox(
                            "Signin",
                            "It seems that your are not signed in with any profile. Do you want to sign in order to buy?",
                            new[] { "Yes, sign in to purchase", "No, bring me to main menu" },
                            0,
                            MessageBoxIcon.Warning,
                            onSigninQuestion,
                            null);
                    }
                    catch (Exception)
                    {
                        _returnToMain();
                    }
                }
            }
            else if(!InputManager.IsMainControllerCanGoToMarketPlace())
            {
                try
                {
                    Guide.BeginShowMessageBox(
                        "Change profile",
                        "It seems that your profile cannot allow you to purchase content on the marketplace. Do you want to change your profile in order to purchase?",
                        new[] { "Yes, change profile to purchase", "No, bring me to main menu" },
                        0,
                        MessageBoxIcon.Warning,
                        onChangeSigninQuestion,
                        null);
                }
                catch (Exception)
                {
                    _returnToMain();
                }
            }
            else
            {
                try
                {
                    Guide.ShowMarketplace(InputManager.PlayerIndex);
                    m_bCheckBuy = true;
                }
                catch (Exception)
                {
                    m_bCheckBuy = false;
                }
            }
        }

        /// <summary>
        /// Message-box callback. Answer 0 is the first button ("Yes, sign in to purchase") and only
        /// sets a flag that update acts on. Any other answer, including a null result from a
        /// dismissed box, returns to the main menu. An exception while ending the box just clears
        /// the flag.
        /// </summary>
        protected void onSigninQuestion(IAsyncResult result)
        {
            if (result != null &&
                result.IsCompleted)
            {
                try
                {
                    int? nResult = Guide.EndShowMessageBox(result);

                    if (nResult == 0)
                    {
                        m_bCheckBuyShowSignin = true;
                    }
                    else
                    {
                        m_bCheckBuyShowSignin = false;
                        _returnToMain();
                    }
                }
                catch (Exception)
                {
                    m_bCheckBuyShowSignin = false;
                }
            }
        }

        /// <summary>
        /// Handled the same way as onSigninQuestion, so accepting a profile change reuses the
        /// sign-in path before buying is retried.
        /// </summary>
        protected void onChangeSigninQuestion(IAsyncResult result)
        {
            if (result != null &&
                result.IsCompleted)
            {
                try
                {
                    int? nResult = Guide.EndShowMessageBox(result);

                    if (nResult == 0)
                    {
                        m_bCheckBuyShowSignin = true;
                    }
                    else
                    {
                        m_bCheckBuyShowSignin = false;
                        _returnToMain();
                    }
                }
                catch (Exception)
                {
                    m_bCheckBuyShowSignin = false;
                }
            }
        }

        /// <summary>
        /// Replaces the current state with a new main menu state.
        /// </summary>
        protected void _returnToMain()
        {
            FlxG.state = new MenuMainState(true, false);
        }

        /// <summary>
        /// Blocks corner input first so nothing else fires during the half-second fade to black,
        /// whose completion callback swaps the state.
        /// </summary>
        protected void _launchThanksMap()
        {
            m_bLastEventProcessed = false;
            FlxG.fade.start(Color.Black, 0.5f, _onLaunchThanksMapFadeDone, true, true);
        }

        /// <summary>
        /// Fade callback that starts a play state on the map named "THANKS" with the "Specials"
        /// argument.
        /// </summary>
        protected void _onLaunchThanksMapFadeDone(Object _sender, EventArgs _e)
        {
            FlxG.state = new BELLERO.BTM.PlayState(LauncherState.PlayOnStart, LauncherState.AllowEdit, "THANKS", "Specials");
        }
    }
}

/*
 * Spawns slime-drop actors from its owner at a fixed interval once an initial delay has passed,
 * but only while the level is playable and not in puzzle mode. init reads the timing and drop
 * parameters, pre-creates ten hidden drops in a stack pool, and registers the behaviour for
 * rendering. update counts down and pops drops from the pool. A drop's death message returns it to
 * the pool. A source sprite is drawn centred on the owner in the owner's colour.
 */
namespace BELLERO.Behaviours.BTM {
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework.Graphics;
    using org.flixel;
    using BELLERO;

    class SpawnSlimeDropBehaviour : Behaviour {
        private FlxSprite m_effect = null;

        private float InitialDelay = 0.0f;
        private float m_timeLeftBeforeFirstSpawn = 0.0f;

        private float FreqDrop = 1.0f; //sec
        private float m_timeLeftUntilDrop = 0.0f;
        private float SpeedDrop = 1.0f;

        private string DropActorName = "slimedrop";

        /// <summary>
        /// Hidden drops ready for reuse; m_livingDrops tracks the ones currently spawned.
        /// </summary>
        Stack<Actor> m_poolDrop = new Stack<Actor>(10);
        List<Actor> m_livingDrops = new List<Actor>(10);

        public SpawnSlimeDropBehaviour(string _id, Actor _owner, Actor.eActorMaterial _material):base(_id, _owner, _material) {
            ;
        }

        protected override void initOwnerFlixelProperties() {
        }

        public override void init() {
            m_effect = m_owner.Level.instanciateSprite("slime_drop_source");
            m_effect.play("idle");
            // Centres the effect on the owner: owner x=100, width=32 and effect width=16 give
            // x=108.
            m_effect.x = m_owner.x+m_owner.width*0.5f-m_effect.width*0.5f;
            m_effect.y = m_owner.y+m_owner.height*0.5f-m_effect.height*0.5f;

            //init behaviour properties
            InitialDelay = getFloatParameter("InitialDelay");

            FreqDrop = getFloatParameter("FreqDrop");
            SpeedDrop = getFloatParameter("DropSpeed");

            DropActorName = getStringParameter("DropActorName");

            m_timeLeftBeforeFirstSpawn = InitialDelay;
           
            for (int i=0; i<10; i++) {
                _pushNewDrop();
            }

            // Starting at zero lets the first drop spawn in the same frame the initial delay runs
            // out.
            m_timeLeftUntilDrop = 0.0f;

            m_owner.CanUpdateBehaviour = true;

            _registerRendererBehaviour();
        }

        protected void _pushNewDrop() {
            Actor AC = m_owner.Level.instanciateActor(DropActorName);
            AC.createComponents(m_owner.Level);
            // The speed is set on the drop's first behaviour, and the notify call lets that
            // behaviour pick up the change.
            AC.getBehaviour(0).setFloatParameter("SlimeDropSpeed", SpeedDrop);
            AC.notifyBehavioursParameterChanges();
            AC.visible = false;
            m_owner.Level.addActorToLayer(m_owner.Level.LayerIso, AC);
            m_poolDrop.Push(AC);
        }

        public override void deinit() {
        }

        static System.Random Rnd = new System.Random();
        protected void _spawnDropSlime() {
            Actor AC = null;
            // An empty pool grows by one actor, so a spawn is never skipped.
            if (m_poolDrop.Count==0) {
                _pushNewDrop();
            }

            AC = m_poolDrop.Pop();
            AC.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_SlimeDropBorn, m_owner);
            m_livingDrops.Add(AC);
        }

        public override void update() {
            if (!m_owner.Level.PuzzleMode) {
                if (m_owner.Level.PlayableMode) {
                    m_timeLeftBeforeFirstSpawn -= FlxG.elapsed;

                    if (m_timeLeftBeforeFirstSpawn <= 0) {
                        m_timeLeftBeforeFirstSpawn = 0.0f;
                        m_timeLeftUntilDrop -= FlxG.elapsed;

                        if (m_timeLeftUntilDrop <= 0) {
                            _spawnDropSlime();
                            // Adding the overshoot keeps the average interval: FreqDrop 1.0 and a
                            // timer at -0.02 give 0.98. At most one drop spawns per frame.
                            m_timeLeftUntilDrop = FreqDrop + m_timeLeftUntilDrop;
                        }
                    }
                } else {
                    // Outside playable mode nothing spawns, and the effect re-centres on the owner
                    // each frame.
                    m_effect.x = m_owner.x + m_owner.width * 0.5f - m_effect.width * 0.5f;
                    m_effect.y = m_owner.y + m_owner.height * 0.5f - m_effect.height * 0.5f;
                }

                m_effect.update();
            }
        }

        public override void checkCollisions() {
        }

        public override void onOverlapsCallback(FlxSpriteCollisionEvent _event, int _callbackId) {
        }

        public override void handleGenericMessage(Actor.eGenericMessage _message, Actor _sender) {
            switch (_message) {
                case Actor.eGenericMessage.eGenericMessage_SlimeDropDie:
                    // A dead drop goes back on the pool for reuse by _spawnDropSlime.
                    m_poolDrop.Push(_sender);
                    m_livingDrops.Remove(_sender);
                    break;
                case Actor.eGenericMessage.eGenericMessage_PlayerHitByJump:
                    // Replies to the jumping sender with a contact message naming this owner.
                    _sender.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_SlimeDropContact, m_owner);
                    break;
            }
        }

        public override void render(SpriteBatch spriteBatch) {
            // The source sprite takes the owner's current tint each frame.
            m_effect.color = m_owner.color;
            m_effect.render(spriteBatch);
        }
    }
}

/*
 * Holds the data and sprites for one collectible item: its id, a second id, three text fields
 * split from one text entry, and two sprites. One sprite is the revealed picture and the other is
 * a placeholder shown while the item is hidden. CreateDefaultVisuals fills shared static sprites
 * once, and playBonusDone copies one of them, so it must run first. The play methods and
 * changeColor tint the sprites and set which one RepresentationIcon returns.
 */
using System;

using org.flixel;
using Microsoft.Xna.Framework;

namespace BELLERO.Managers.BTM
{
    public class BTMInfo
    {
	    private static string m_defaultAnimId = "0";
	    private static FlxSprite BlankRepresentation = null;
	    private static FlxSprite BonusDoneRepresentation = null;
	    private static FlxSprite LockIcon = null;

	    private string m_id;
	    private string m_tmId;
	    private string m_animId;

	    private string m_txtGameName;
	    private string m_txtDevTeam;
	    private string m_txtPlateform;
	    private string m_txtDescId;

	    /// <summary>
	    /// Placeholder shown while the item is hidden. playBonusDone swaps it for a new sprite, so
	    /// callers holding the old reference keep the old sprite.
	    /// </summary>
	    private FlxSprite m_representationUnrevealed;
	    private FlxSprite m_representation;
	    private string m_paletteId;

	    // cache stuff
	    private bool m_bUseUnrevealedRepresentation = true;

	    public string ID()
        {
            return m_id;
        }
	    public string tmID()
        {
            return m_tmId;
        }

        // public
        public static void CreateDefaultVisuals()
        {
	        // These statics are shared by every instance, so this runs once rather than per item.
	        // playBonusDone copies BonusDoneRepresentation and reads its current animation, so it
	        // fails if this has not run.
	        LockIcon = ResourcesLibrary.Instance.InstanciateSprite("BTMs_3");
	        LockIcon.play("9");

	        BonusDoneRepresentation = ResourcesLibrary.Instance.InstanciateSprite("BTMs_3");
	        BonusDoneRepresentation.play("11");
        }

	    public BTMInfo(string _id, string _tmID, string _paletteId, string _animId, string _txtDescId)
        {
            m_id = _id;
            m_tmId = _tmID;
            m_animId = _animId;

            m_txtDescId = _txtDescId;
            // The text entry must hold at least three '|'-separated fields, in the order name,
            // team, platform. For example "Name|Team|Console" gives three values. With fewer
            // fields, indexing values[1] or values[2] throws.
            string[] values = TextDataBase.Instance.getText( _txtDescId ).Split('|');
            m_txtGameName = values[0];
            m_txtDevTeam = values[1];
            m_txtPlateform = values[2];
            m_txtDescId = _txtDescId;

		    m_paletteId = _paletteId;
            // The palette id names the sprite resource for the revealed picture, and the animation
            // id picks the frame within it.
            m_representation = ResourcesLibrary.Instance.InstanciateSprite(_paletteId);
            m_representation.play(m_animId);
		    // The item starts hidden, because the flag defaults to true.
		    m_representationUnrevealed = ResourcesLibrary.Instance.InstanciateSprite("BTMs_3");
		    m_representationUnrevealed.play("10");
        }

	    public string GameName
        {
            get { return m_txtGameName; }
        }
        public string DevTeam
        {
            get { return m_txtDevTeam; }
        }
        public string Platform
        {
            get { return m_txtPlateform; }
        }
        public string FoundAnimId
        {
            get { return m_animId; }
        }

	    /// <summary>
	    /// Shows the placeholder and greys both sprites, so the revealed sprite is already grey if
	    /// it is shown later.
	    /// </summary>
	    public void playLockAnim()
        {
	        m_bUseUnrevealedRepresentation = true;
	        m_representation.color = Color.Gray;
	        m_representationUnrevealed.color = Color.Gray;
	        m_representationUnrevealed.play("10");
        }
        public void playBonusDone()
        {
	        // The new sprite is built from the shared bonus-done sprite and plays that sprite's
	        // current animation. The visibility flag is not changed here.
	        m_representationUnrevealed = new FlxSprite(BonusDoneRepresentation);
	        m_representationUnrevealed.play(BonusDoneRepresentation.CurAnim.name);
        }
        public void playUnLockAnim()
        {
	        m_bUseUnrevealedRepresentation = true;
	        m_representation.color = Color.White;
	        m_representationUnrevealed.color = Color.White;
	        m_representationUnrevealed.play("10");
        }
        public void playBTMFoundAnim()
        {
	        // From now on RepresentationIcon returns the revealed sprite. Only its colour is
	        // reset, and the placeholder keeps whatever tint it had.
	        m_bUseUnrevealedRepresentation = false;
	        m_representation.color = Color.White;
        }

        public FlxSprite BlankRepresentationSprite
        {
            get { return BlankRepresentation; }
        }
        public FlxSprite BonusDoneRepresentationSprite
        {
            get { return BonusDoneRepresentation; }
        }
        public FlxSprite LockIconSprite
        {
            get { return LockIcon; }
        }

        public bool UseUnrevealedRepresentation
        {
            set { m_bUseUnrevealedRepresentation = value; }
        }

        public FlxSprite RepresentationIcon
        {
            get
            {
                // The flag set by the play methods or by UseUnrevealedRepresentation decides which
                // sprite is returned.
                if( m_bUseUnrevealedRepresentation )
                {
                    return m_representationUnrevealed;
                }
                else
                {
                    return m_representation;
                }
            }
        }
        public FlxSprite RevealedRepresentation
        {
            get { return m_representation; }
        }

        public void changeColor( Color _color )
        {
	        // Both sprites are tinted, so the colour stays the same when the flag switches between
	        // them.
	        m_representation.color = _color;
	        m_representationUnrevealed.color = _color;
        }

    }
}

/*
 * Represents a dialog as an id, a flag for whether it needs validation, and a default display
 * time, plus an ordered list of steps. Steps are appended in the order addStep is called, and each
 * step gets the dialog's default time when it is given none.
 */
using System.Collections.Generic;

namespace BELLERO.Managers.BTM
{
    //--
    public class Dialog
    {
        // Dialog id:
        protected string m_id;
        private bool m_bNeedValidation;
        private float m_timer;
        //--
        // List of steps (eg. texts to display):
        protected List<DialogStep> m_dialogSteps = new List<DialogStep>(3);
        //--
        public Dialog(string _id, bool _needValidation, float _timer)
        {
            m_id = _id;
            m_bNeedValidation = _needValidation;
            m_timer = _timer;
        }//endof Dialog()
        //--
        public void addStep(string _idText, string _idAnimPortrait, float _timer)
        {
            // The negated comparison also catches NaN, so 0, -1 or NaN all fall back to the
            // dialog-wide timer; with a constructor timer of 2.5, addStep(text, portrait, 0)
            // stores a step lasting 2.5.
            if (!(_timer > 0))
                _timer = m_timer;

            m_dialogSteps.Add(new DialogStep(_idText, _idAnimPortrait, _timer));
        }//endof addStep()
        //--
        public List<DialogStep> DialogSteps
        {
            get { return(m_dialogSteps);}
        }//endof DialogSteps
        //--
        public string Id
        { 
            get { return(m_id); }
        }
        //--
        public bool NeedValidation
        { 
            get { return(m_bNeedValidation); }
        }
        //--
    }//endof class Dialog
}

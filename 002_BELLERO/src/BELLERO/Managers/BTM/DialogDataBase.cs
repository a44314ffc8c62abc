/*
 * Loads the game's dialog definitions once from an XML content asset into a singleton dictionary
 * keyed by dialog id, and hands them out by id. load must run before getDialog is used in normal
 * play, otherwise the lookup finds an empty table. In online-content mode getDialog does not use
 * the loaded table: it checks a separate custom table, and if the id is not there it treats the id
 * itself as the dialog text and builds a throwaway Dialog from it.
 */
using System;
using System.Collections.Generic;

using org.flixel;

using Microsoft.Xna.Framework;

using System.Xml.Linq;

using BELLERO.BTM;

namespace BELLERO.Managers.BTM
{
    class DialogDataBase
    {

#region accessor
        /// <summary>
        /// Created lazily on first Instance access; the constructor is protected, so Instance is
        /// the usual way to get the object.
        /// </summary>
        protected static DialogDataBase m_Instance = null;
        public static DialogDataBase Instance
        {
            get 
            {
                if (m_Instance == null)
                {
                    m_Instance = new DialogDataBase();
                }
                return m_Instance; 
            }
        }
#endregion

        /// <summary>
        /// Set after the first load call whether or not the asset was found, so a failed load is
        /// not retried.
        /// </summary>
        private bool m_bLoaded = false;

        /// <summary>
        /// Keyed by each Dialog's Id; holds only what _populateDatabase stored.
        /// </summary>
        private Dictionary<string, Dialog> m_dialogDataBase = new Dictionary<string, Dialog>(100);

        private string m_customLevelName = "";

        /* for custom content online */
        private Dictionary<string, Dialog> m_customDialogDataBase = new Dictionary<string, Dialog>(20);

        protected DialogDataBase()
        {
        }

        /// <summary>
        /// Outside online-content mode a missing id makes the dictionary indexer throw
        /// KeyNotFoundException rather than return null.
        /// </summary>
        public Dialog getDialog(string _id)
        {
            /* dirty mode for online custom content*/
            if (GameVars.GameMode() == GameMode.GameMode_OnlineContent)
            {
                if (m_customDialogDataBase.ContainsKey(_id))
                {
                    return m_customDialogDataBase[_id];
                }

                // The id is parsed as text: ";;;" separates steps and ";;" inside a step becomes
                // "[r]". For example "Hi;;there;;;Bye" gives two steps, "Hi[r]there" and "Bye".
                String[] splittedDialogIds = null;

                String[] separators = new String[1];
                separators[0] = ";;;";

                splittedDialogIds = _id.Split(separators, StringSplitOptions.RemoveEmptyEntries);

                // Built fresh on every call and never cached, with validation on and no delay;
                // every step uses the same portrait animation and a zero timer.
                Dialog dialog = new Dialog("DLG_ID_COMMUNITY", true, 0.0f);

                if (splittedDialogIds != null)
                {
                    for (int splittedDialogIdId = 0; splittedDialogIdId < splittedDialogIds.Length; splittedDialogIdId++ )
                    {
                        String currentSplittedDialogId = splittedDialogIds[splittedDialogIdId];
                        currentSplittedDialogId = currentSplittedDialogId.Replace(";;", "[r]");

                        dialog.addStep(currentSplittedDialogId, "guy_silhouette", 0.0f);
                    }
                }
                else
                {
                    dialog.addStep("ERROR", "guy_silhouette", 0.0f);
                }

                return dialog;
            }

            // Normal mode: direct lookup in the table filled by _populateDatabase.
            return m_dialogDataBase[_id];
        }

        public void load()
        {
            if (!m_bLoaded)
            {
                _load();
                m_bLoaded = true;
            }
        }

        protected void _load()
        {
            XDocument doc = null;

            // Any content-loading exception is swallowed, leaving the table empty; getDialog then
            // throws for every id in normal mode.
            try
            {
                doc = FlxG.Content.Load<XDocument>("bellero/metainfos/Dialogs");
            }
            catch (Exception){}

            if (doc != null)
            {
                _populateDatabase(doc);
            }
        }

        protected void _populateDatabase(XDocument _doc)
        {
            Dialog newDialog;

            XAttribute attribut = null;

            bool bValidationEnabled;

            float delayAttributValue = 0.0f;

            // Descendants visits every Dialog element at any depth under each Dialogs element, so
            // the XML nesting is not strictly checked.
            foreach (XElement arbaletriersElt in _doc.Descendants("Dialogs"))
            {
                foreach (XElement arbaletrierElt in arbaletriersElt.Descendants("Dialog"))
                {
                    // if there is a timer display, the dialogs stuffs are not manual but automatique
                    bValidationEnabled = (arbaletrierElt.Attribute("needValidation").Value != "0");

                    // so no need to check (next loop)
                    if (!bValidationEnabled)
                    {
                        // Convert.ToSingle parses with the current culture, so the decimal
                        // separator in the XML must match it.
                        delayAttributValue = Convert.ToSingle(arbaletrierElt.Attribute("timer").Value);
                    }
                    // so check, default value
                    else
                    {
                        delayAttributValue = 0.0f;
                    }

                    newDialog = new Dialog(arbaletrierElt.Attribute("id").Value, bValidationEnabled, delayAttributValue);

                    foreach (XElement stepDialogElt in arbaletrierElt.Descendants("DialogStep"))
                    {
                        // Reset for each step so a previous step's timer never carries over; a
                        // missing step timer or a validated dialog gives 0.
                        delayAttributValue = 0.0f;
                        if (!bValidationEnabled)
                        {
                            attribut = stepDialogElt.Attribute("timer");
                            if (attribut != null)
                            {
                                delayAttributValue = Convert.ToSingle(attribut.Value);
                            }
                        }

                        // txtId and portraitAnim are required on each step; a missing one throws.
                        newDialog.addStep(
                            stepDialogElt.Attribute("txtId").Value,
                            stepDialogElt.Attribute("portraitAnim").Value,
                            delayAttributValue
                        );
                    }

                    // A later Dialog with the same id replaces the earlier one instead of
                    // throwing.
                    m_dialogDataBase[newDialog.Id] = newDialog;
                }
            }
        }
    }
}

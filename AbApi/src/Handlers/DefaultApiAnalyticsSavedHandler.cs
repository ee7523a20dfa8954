/*
 * Reacts to the server's reply to an analytics upload: on success it stores the send time and
 * reports success to Analytics, otherwise it moves the next analytics attempt one hour ahead and
 * logs the reply text.
 */
using System;
using System.Xml.Linq;
using AbGui;
using AlbeLix.Internet;
using System.Windows;
using System.Windows.Controls;
using AbFlexTrans;
using AlbeLix.Collections;
using AbGui.Commands;
using BelbeTia;

namespace AbApi.Handlers
{
    public class DefaultApiAnalyticsSavedHandler
    {
        #region virtual methods: HANDLESTUFF
        /// <summary>
        /// Analytics sent confirmation
        /// </summary>
        public virtual void HandleAnalyticsSaved(object sender, XElement xml)
        {
            string txt = xml.Value;
            try
            {
                // A missing or non-boolean success attribute throws and lands in the catch, which
                // is handled the same way as a failure.
                if (bool.Parse(xml.Attribute("success").Value))
                {
                    G.Store.Set<DateTime>("SettingKey_LAST_A_SENT_DATETIME", DateTime.Now);
                    Analytics.AnalyticsSentSuccessfully();
                }
                else
                {
                    AbApiCall.NextAnalyticsOnCallFineDateTime = DateTime.Now.AddHours(1);
                    if (!string.IsNullOrWhiteSpace(txt))
                        G.log(txt);
                }
            }
            catch (Exception)
            {
                AbApiCall.NextAnalyticsOnCallFineDateTime = DateTime.Now.AddHours(1);
                G.log("Error updating alytics - " + txt);
            }
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using AbApi.Handlers;
using BelbeTia;

namespace AbApi
{
    /// <summary>
    /// One call of the product's web API: posts data and the pending analytics counters to the
    /// ApiUrl setting as a form, and hands each element of the XML answer to its handler.
    /// </summary>
    public class AbApiCall
    {
        /// <summary>
        /// Analytics go out with a call only from this time on (unless SendAnalyticsWithoutTimeRestrictions).
        /// </summary>
        public static DateTime NextAnalyticsOnCallFineDateTime { get; set; }

        /// <summary>
        /// The form fields posted with the call.
        /// </summary>
        public Dictionary<string, string> data = new Dictionary<string, string>();

        /// <summary>
        /// Whether answers may show popups to the user.
        /// </summary>
        public bool UiNotifications { get; set; } = true;

        public bool SendAnalyticsWithoutTimeRestrictions { get; set; }

        /// <summary>
        /// Raised when the call has ended, also when it failed.
        /// </summary>
        public event EventHandler ApiCallFinished;

        readonly DefaultApiMaintainanceModeHandler _maintainanceModeHandler = new DefaultApiMaintainanceModeHandler();
        readonly DefaultApiAnalyticsSavedHandler _analyticsSavedHandler = new DefaultApiAnalyticsSavedHandler();

        /// <summary>
        /// Makes the call, on a pool thread when async is true.
        /// </summary>
        public void Call(bool async)
        {
            if (async)
            {
                ThreadPool.QueueUserWorkItem(o => Call(false));
                return;
            }
            try
            {
                var form = new NameValueCollection();
                foreach (var entry in data)
                {
                    form.Add(entry.Key, entry.Value);
                }
                foreach (var counter in Analytics.TakePending(SendAnalyticsWithoutTimeRestrictions || DateTime.Now >= NextAnalyticsOnCallFineDateTime))
                {
                    form.Add("analytics_" + counter.Key, counter.Value.ToString());
                }

                string answer;
                using (var client = new WebClient())
                {
                    answer = Encoding.UTF8.GetString(client.UploadValues(G.S.ApiUrl, form));
                }
                foreach (var element in XDocument.Parse(answer).Root.Elements())
                {
                    HandleElement(element);
                }
            }
            catch (Exception ex)
            {
                G.log("API call failed: " + ex.Message);
            }
            finally
            {
                if (ApiCallFinished != null)
                {
                    ApiCallFinished(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// A failing handler is logged and the other elements are still handled.
        /// </summary>
        void HandleElement(XElement element)
        {
            try
            {
                switch (element.Name.LocalName)
                {
                    case "MaintainanceMode":
                        _maintainanceModeHandler.HandleElementMaintainanceMode(this, element);
                        break;
                    case "AnalyticsSaved":
                        _analyticsSavedHandler.HandleAnalyticsSaved(this, element);
                        break;
                    default:
                        G.log("API answer element without handler: " + element.Name);
                        break;
                }
            }
            catch (Exception ex)
            {
                G.log("Handling API answer element " + element.Name + " failed: " + ex.Message);
            }
        }
    }
}

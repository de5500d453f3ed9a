/*
 * Display model for one job in a grouped list. Its fields are set through BaseModel.SetProperty,
 * and it adds two composed caption strings. PayloadErrorMessage has a getter that turns a stored
 * JSON error reply into the text shown to the user.
 */
using System;
using Galdevio.Mobile.GTO.Data.Models;
using Newtonsoft.Json.Linq;

namespace Galdevio.Mobile.GTO.Models.Groups
{
    public class JobGroup : BaseModel
    {
        private bool modifiedLocally;
        private DateTime modifiedAt;
        private string clientWorkOrderNumber;
        private string jobDescription;
        private string jobTypeName;
        private string locationName;
        private string storeCode;
        private string customerName;
        private DateTime dateCompletedUTC;
        private bool completed;
        private Guid job_Guid;
        private Guid location_Guid;
        private string payloadErrorMessage;

        public bool ModifiedLocally
        {
            get => modifiedLocally;
            set => SetProperty(ref modifiedLocally, value);
        }

        public DateTime ModifiedAt
        {
            get => modifiedAt;
            set => SetProperty(ref modifiedAt, value);
        }

        public string ClientWorkOrderNumber
        {
            get => clientWorkOrderNumber;
            set => SetProperty(ref clientWorkOrderNumber, value);
        }

        public string JobDescription
        {
            get => jobDescription;
            set => SetProperty(ref jobDescription, value);
        }

        public string JobTypeName
        {
            get => jobTypeName;
            set => SetProperty(ref jobTypeName, value);
        }

        public string LocationName
        {
            get => locationName;
            set => SetProperty(ref locationName, value);
        }

        public string StoreCode
        {
            get => storeCode;
            set => SetProperty(ref storeCode, value);
        }

        public string CustomerName
        {
            get => customerName;
            set => SetProperty(ref customerName, value);
        }

        public DateTime DateCompletedUTC
        {
            get => dateCompletedUTC;
            set => SetProperty(ref dateCompletedUTC, value);
        }

        public bool Completed
        {
            get => completed;
            set => SetProperty(ref completed, value);
        }

        public Guid Job_Guid
        {
            get => job_Guid;
            set => SetProperty(ref job_Guid, value);
        }

        public Guid Location_Guid
        {
            get => location_Guid;
            set => SetProperty(ref location_Guid, value);
        }

        /// <summary>
        /// Joins type and description with " - " only when the description has text: "Service" and
        /// "Annual" give "Service - Annual", while a blank description gives just "Service". A null
        /// JobTypeName adds nothing.
        /// </summary>
        public string JobTypeAndDescription => $"{JobTypeName}{(string.IsNullOrWhiteSpace(JobDescription) ? string.Empty : " - " + JobDescription)}";
        /// <summary>
        /// Nulls become empty strings but the separator always stays, so two nulls give " - ".
        /// </summary>
        public string ParentCustomerAndLocation => $"{CustomerName ?? string.Empty} - {LocationName ?? string.Empty}";

        public string PayloadErrorMessage
        {
            // Blank or whitespace text is returned unchanged, with null turned into empty at the
            // end. Anything else is parsed again on every read, so the stored raw reply itself is
            // never altered.
            get
            {
                string value = payloadErrorMessage;

                if (!string.IsNullOrWhiteSpace(value))
                {
                    try
                    {
                        JObject errorMessage = JObject.Parse(value ?? "{ \"Message\": \"Error Sending Payload.\" }");

                        // Key lookup is case-sensitive, so "Message" is tried before "message". A
                        // JSON null value falls back to the generic text.
                        if (errorMessage?.ContainsKey("Message") == true)
                        {
                            value = errorMessage?.Value<string>("Message") ?? "Error Sending Payload.";
                        }
                        else if (errorMessage?.ContainsKey("message") == true)
                        {
                            value = errorMessage?.Value<string>("message") ?? "Error Sending Payload.";
                        }
                        else
                        {
                            value = "Error Sending Payload.";
                        }

                        // The match ignores case, and a reply saying the order already exists is
                        // shown as success. For example, "this order has already been created in
                        // the system (123)" becomes "Request processed successfully.".
                        if (value.Contains("This Order has already been created in the system", StringComparison.OrdinalIgnoreCase))
                        {
                            value = "Request processed successfully.";
                        }
                    }
                    catch(Exception ex)
                    {
                        // Text that is not a JSON object, such as plain text or an array, makes
                        // JObject.Parse throw. The parser's exception message is then shown in
                        // place of the stored text.
                        value = ex.Message;
                    }
                }

                return value ?? string.Empty;
            }
            // Stores the raw reply; the translation above happens only when the value is read.
            set => SetProperty(ref payloadErrorMessage, value);
        }
    }
}

/*
 * Holds one job as received from an external system, shaped for display in a list. Title,
 * SubTitle, SecondaryTitle and GroupByText are read-only views over other members. ID, Type and
 * DateIssued set their fields through BaseModel.SetProperty, while the remaining members are plain
 * auto-properties.
 */
using Galdevio.Mobile.GTO.Data.Models;
using System;
using System.Collections.Generic;
namespace Galdevio.Mobile.GTO.Models.ExternalComms
{
    public class ExternalCommsJob : BaseModel
    {
        private string id;
        private string type;
        private DateTime dateIssued;

        public string MainText { get; set; }
        public string DetailText { get; set; }
        public string HighlightText { get; set; }
        public string Title { get => ID; }
        public string SubTitle { get => CustomerName; }
        /// <summary>
        /// Recomputed on each read from DateIssued, using the current culture's short date pattern.
        /// </summary>
        public string SecondaryTitle { get => DateIssued.ToShortDateString(); }
        public string GroupByText { get => string.Empty;}
        public string ID { get => id; set => SetProperty(ref id, value); }
        public string Type { get => type; set => SetProperty(ref type, value); }
        public DateTime DateIssued { get => dateIssued; set => SetProperty(ref dateIssued, value); }
        public string JobType { get; set; }
        public string Description { get; set; }
        public int CustomerID { get; set; }
        public string CustomerName { get; set; }
        public int SiteID { get; set; }
        public string SiteName { get; set; }
        public string ContactName { get; set; }
        public string Telephone { get; set; }
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string Town { get; set; }
        public string County { get; set; }
        public string Country { get; set; }
        public string PostCode { get; set; }
        public int DefaultJobGroupKey { get; set; }
        public int DefaultJobSubGroupKey { get; set; }
        /// <summary>
        /// Defaults to 1. Assets below has no initializer and stays null until it is assigned.
        /// </summary>
        public int AccountType { get; set; } = 1;
        public List<ExternalCommsEquipment> Assets { get; set; }
    }
}

/*
 * Keeps gross, tare and net weight strings in step and picks an in/out direction from the sign of
 * the net. Setting Gross or Tare parses both values with App.CultureInfo, counting blank text as
 * 0, and writes their difference, rounded to four places, into Net. Setting Net parses it again
 * and looks up the matching entry in the InOut list, which the constructor loads from the
 * database.
 */
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.ExternalComms;
using Galdevio.Mobile.GTO.Views.PopUps;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class GrossTareViewModel : BaseViewModel
    {
        #region Properties
        IGTO GTO;

        string _tare = "0";
        public string Tare
        {
            get { return _tare; }
            set
            {
                SetProperty(ref _tare, value);

                double tare;
                // If either value fails to parse, Net keeps its previous value. For example, Gross
                // "10.5" and Tare "2.25" give a Net of "8.25".
                if (double.TryParse(string.IsNullOrWhiteSpace(value) ? "0" : value, System.Globalization.NumberStyles.Any, App.CultureInfo, out tare))
                {
                    double gross;
                    if (double.TryParse(string.IsNullOrWhiteSpace(Gross) ? "0" : Gross, System.Globalization.NumberStyles.Any, App.CultureInfo, out gross))
                    {
                        Net = Math.Round(gross - tare, 4).ToString();
                    }
                }
            }
        }

        string _gross = "0";
        public string Gross
        {
            get { return _gross; }
            set
            {
                SetProperty(ref _gross, value);

                double gross;
                // This mirrors the Tare setter with the roles swapped, so whichever field is
                // edited last recomputes Net from both.
                if (double.TryParse(string.IsNullOrWhiteSpace(value) ? "0" : value, System.Globalization.NumberStyles.Any, App.CultureInfo, out gross))
                {
                    double tare;
                    if (double.TryParse(string.IsNullOrWhiteSpace(Tare) ? "0" : Tare, System.Globalization.NumberStyles.Any, App.CultureInfo, out tare))
                    {
                        Net = Math.Round(gross - tare, 4).ToString();
                    }
                }
            }
        }

        string _net = "0";
        public string Net
        {
            get { return _net; }
            set
            {
                SetProperty(ref _net, value);


                int direction_ = 0;
                double net;
                if (double.TryParse(string.IsNullOrEmpty(value) ? "0" : value, System.Globalization.NumberStyles.Any, App.CultureInfo, out net))
                {
                    // The direction code is 1 for a positive net, 2 for a negative net and 0 for a
                    // net of zero. For example, a net of -3 selects the entry whose ServerID is 2.
                    direction_ = (net > 0d ? 1 : net < 0d ? 2 : 0);
                    // Direction becomes null if DirectionsAvailable is null or has no entry with
                    // that ServerID. Because Direction has a plain auto-setter, the change is
                    // announced by hand on the next line.
                    Direction = DirectionsAvailable?.Where(x => x.ServerID == direction_).FirstOrDefault();
                    OnPropertyChanged(nameof(Direction));
                }
            }
        }

        public InOut Direction { get; set; }

        public List<InOut> DirectionsAvailable { get; set; }
        #endregion

        #region Constructor
        public GrossTareViewModel(IGTO gTO) : base()
        {
            GTO = gTO;
            Init();
        }

        /// <summary>
        /// The Net setter depends on this list. Direction stays null until Gross, Tare or Net is
        /// first assigned, because the backing fields start at "0" without going through the
        /// setters.
        /// </summary>
        private void Init()
        {
            DirectionsAvailable = GTO.Database.GetList<InOut>();
        }
        #endregion
    }
}

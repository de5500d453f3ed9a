/*
 * Holds one SQLite row of favourites: a type label, the favourite items kept as a single string,
 * and the key of the engineer they belong to. Each setter passes the new value and the property's
 * own name to the base model's SetProperty.
 */
using System;
using SQLite;

namespace Galdevio.Mobile.GTO.Data.Models
{
    public class FavouriteData : BaseModel
    {
        /// <summary>
        /// SQLite assigns this key when the row is inserted, because of AutoIncrement.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }

        private string _favouriteType = String.Empty;
        public string FavouriteType
        {
            get
            {
                return _favouriteType;
            }
            set
            {
                this.SetProperty<string>(ref _favouriteType, value, "FavouriteType");
            }
        }

        private string _favouriteItems = String.Empty;
        public string FavouriteItems
        {
            get
            {
                return _favouriteItems;
            }
            set
            {                
                this.SetProperty<string>(ref _favouriteItems, value, "FavouriteItems");
            }
        }

        private int _engineerkey;
        public int EngineerKey
        {
            get
            {
                return _engineerkey;
            }
            set
            {
                this.SetProperty<int>(ref _engineerkey, value, "EngineerKey");
            }
        }

    }
}

/*
 * Holds one selectable list entry: text, color, font weight, check state, visibility and an
 * arbitrary Data object. Most setters raise PropertyChanged only when the value really changes, so
 * bound views skip redundant refreshes. PlanValue, CurrentValue and IsActive read through to Data
 * when it is a DataRow with a column of that name. Otherwise they fall back to their own fields.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Media;
using System.Windows;

namespace TaldaRio.WPF.UI
{
	public class SelectionItem : INotifyPropertyChanged
	{
		private Color _Color;
		private bool _IsChecked;
		private string _Text;
		private FontWeight _FontWeight;
        private Object _Data;
		/// <summary>
		/// Public backing field for Visibility; assigning it directly skips the change
		/// notification. Its default is Visible, the first enum value.
		/// </summary>
		public Visibility visibility;

        public SelectionItem()
            : base()
        {
            // Alpha 0 makes the default color fully transparent.
            _Color = Color.FromArgb(0, 255, 255, 255);
            _FontWeight = FontWeights.Normal;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public virtual Color Color
        {
            get { return _Color; }
            set
            {
                if (_Color == value) return;
                else
                {
                    _Color = value;
                    NotifyPropertyChanged("Color");
                }
            }
        }

        public virtual bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                if (_IsChecked == value) return;
                else
                {
                    _IsChecked = value;
                    NotifyPropertyChanged("IsChecked");
                }
            }
        }

		public Visibility Visibility
		{
			get { return visibility; }
			set
			{
				if (visibility == value) return;
				visibility = value;
                NotifyPropertyChanged("Visibility");
			}
		}

        public virtual String Text
        {
            get
            {
                return _Text;
            }
            set
            {
                if (_Text == value) return;
                else
                {
                    _Text = value;
                    NotifyPropertyChanged("Text");
                }
            }
        }

        public virtual FontWeight FontWeight
        {
            get
            {
                return _FontWeight;
            }
            set
            {
                if (_FontWeight == value) return;
                else
                {
                    _FontWeight = value;
                    NotifyPropertyChanged("FontWeight");
                }
            }
        }

        /// <summary>
        /// Data raises no notification, so the row-backed getters below do not announce a new Data
        /// value.
        /// </summary>
        public Object Data
        {
            get
            {
                return _Data;
            }
            set
            {
                _Data = value;
            }
        }

		private Visibility starVisibility = System.Windows.Visibility.Collapsed;
		/// <summary>
		/// Setting StarVisibility directly raises no event; IsFavorite is the notifying way to
		/// change it.
		/// </summary>
		public virtual Visibility StarVisibility
		{
			get
			{
				return starVisibility;
			}
			set
			{
				starVisibility = value;
			}
		}
		/// <summary>
		/// True only for Visible, and setting false collapses the star. Notifies on every set, even
		/// when the value is unchanged.
		/// </summary>
		public bool IsFavorite
		{
			get
			{
				return StarVisibility == System.Windows.Visibility.Visible;
			}
			set
			{
				StarVisibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
				NotifyPropertyChanged("IsFavorite");
			}
		}

		private double planValue = -1;
		public double PlanValue
		{
			get
			{
				// When Data is a DataRow with a PlanValue column, that cell wins and a value set
				// through the setter is never returned. Without such a row, the field's default of
				// -1 applies.
				if (Data != null && Data is System.Data.DataRow
					&& ((System.Data.DataRow)Data).Table.Columns.Contains("PlanValue"))
				{
					return ((System.Data.DataRow)Data).Field<double>("PlanValue");
				}
				else return planValue;
			}
			set
			{
				planValue = value;
				NotifyPropertyChanged("PlanValue");
			}
		}

		private double currentValue;
		public double CurrentValue
		{
			get
			{
				if (Data != null && Data is System.Data.DataRow
					&& ((System.Data.DataRow)Data).Table.Columns.Contains("CurrentValue"))
				{
					return ((System.Data.DataRow)Data).Field<double>("CurrentValue");
				}
				else return currentValue;
			}
			set
			{
				currentValue = value;
				NotifyPropertyChanged("CurrentValue");
			}
		}

		/// <summary>
		/// Defaults to true when no IsActive column backs the item.
		/// </summary>
		private bool isActive = true;
		public bool IsActive
		{
			get
			{
				if (Data != null && Data is System.Data.DataRow
					&& ((System.Data.DataRow)Data).Table.Columns.Contains("IsActive"))
				{
					return ((System.Data.DataRow)Data).Field<bool>("IsActive");
				}
				else return isActive;
			}
			set
			{
				isActive = value;
				NotifyPropertyChanged("IsActive");
			}
		}
	}
}

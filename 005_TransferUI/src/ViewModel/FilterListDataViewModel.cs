/*
 * Holds one checkable entry of a filter list, with text, value and selection flags that raise
 * PropertyChanged for binding. Three setters return early on an unchanged value, so no
 * notification fires; IsCheck notifies on every set. ListBoxDataComparer treats entries as
 * duplicates when their IsSelected, DisplayText and DisplayValue all match.
 */
using System;
using System.Collections.Generic;

namespace TransferUI.ViewModel
{
    public class FilterListDataViewModel : ListItemViewModelBase
    {
        public FilterListDataViewModel()
        {
        }
        #region Public Variables

        private bool _isAllSelect;
        public bool IsAllSelect
        {
            get { return _isAllSelect; }
            set
            {
                if (_isAllSelect == value)
                {
                    return;
                }
                _isAllSelect = value;
                OnPropertyChanged("IsAllSelect");
            }
        }

        private string _displayText = "";
        public string DisplayText
        {
            get { return _displayText; }
            set
            {
                if (_displayText == value)
                {
                    return;
                }
                _displayText = value;
                OnPropertyChanged("DisplayText");
            }
        }

        private string _displayValue = "";
        public string DisplayValue
        {
            get { return _displayValue; }
            set
            {
                if (_displayValue == value)
                {
                    return;
                }
                _displayValue = value;
                OnPropertyChanged("DisplayValue");
            }
        }

        private bool _isCheck;
        public bool IsCheck
        {
            get { return _isCheck; }
            set
            {
                // There is no equality check here, so assigning the same value still notifies.
                _isCheck = value;
                OnPropertyChanged("IsCheck");
            }
        }

        #endregion Public Variables
    }

    /// <summary>
    /// 去除重复的设备名称
    /// </summary>
    public class ListBoxDataComparer : IEqualityComparer<FilterListDataViewModel>
    {

        #region IEqualityComparer<FilterListDataViewModel> Members

        public bool Equals(FilterListDataViewModel x, FilterListDataViewModel y)
        {
            // Entries with the same text and value but a different IsSelected count as distinct; a
            // null DisplayText or DisplayValue on x throws, which the empty-string defaults avoid.
            return x.IsSelected.Equals(y.IsSelected) && x.DisplayText.Equals(y.DisplayText) && x.DisplayValue.Equals(y.DisplayValue);
        }

        public int GetHashCode(FilterListDataViewModel obj)
        {
            // Every entry shares hash 0, so Distinct and hash sets decide every comparison through
            // Equals alone.
            return 0;
        }

        #endregion
    }


}

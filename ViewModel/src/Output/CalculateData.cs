/*
 * Holds one calculated scheme: a tag, a title, building and unit lists that start empty, and ratio
 * and count figures kept as text. Only IsSelected raises PropertyChanged, so views bound to the
 * other properties do not refresh when those change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ViewModel.Output
{
    public class CalculateData : INotifyPropertyChanged
    {
        private bool isSelected;
        public int Tag { get; set; }
        public string Title { get; set; }
        public List<BuildingStatics> BuildingDatas { get; set; } = new List<BuildingStatics>();
        public List<UnitStatics> UnitDatas { get; set; } = new List<UnitStatics>();
        public string AreaRatio { get; set; }
        public string CoverageRatio { get; set; }
        public string BuildingNumTotal { get; set; }
        public bool IsSelected
        {
            get { return isSelected; }
            // Raises the event on every set, even when the value is unchanged.
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
        public string ID { get; private set; }
        /// <summary>
        /// Keeps the given id, or a new GUID string when it is null.
        /// </summary>
        private void NewID(string id = null)
        {
            ID = id ?? Guid.NewGuid().ToString();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

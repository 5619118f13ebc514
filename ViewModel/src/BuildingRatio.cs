/*
 * Keeps six numeric ratios, one per letter A to F, and raises PropertyChanged when one changes so
 * bound views can update. Callers set them through the properties or by letter tag with AddRatio,
 * and restore them all to 1 with Reset. CreateRatioList turns the first n ratios into small
 * whole-number weights. The static Instance refers to the most recently constructed object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ViewModel
{
    /// <summary>
    /// เข้าถึงตัวอักษร alphabet A B C D E F
    /// </summary>
    public class BuildingRatio : INotifyPropertyChanged
    {
        /// <summary>
        /// Every constructor call overwrites this, so it holds the latest instance, not necessarily
        /// the one a view is bound to.
        /// </summary>
        public static BuildingRatio Instance { get; private set; }

        public BuildingRatio()
        {
            Instance = this;
        }

        /// <summary>
        /// Divides the first n ratios, A first, by the smallest positive one and rounds each. For
        /// example, A=2, B=4, C=0 with n=3 gives [1,2]. Results of zero or less are dropped, so the
        /// list can be shorter than n and no longer shows which letter each entry came from.
        /// </summary>
        public List<int> CreateRatioList(int n)
        {
            List<int> arr = new List<int>();

            double[] buildings = new double[n];

            List<double> ListRatio = new List<double>
            {
                ARatio, BRatio, CRatio, DRatio, ERatio, FRatio
            };

            // n must be at most six to stay inside the six-entry list.
            for (int i = 0; i < n; i++)
            {
                buildings[i] = ListRatio[i];
            }
            // Zeros are skipped so none of them becomes the divisor. If none of the first n ratios
            // is positive, Min throws on the empty sequence.
            var minRatio = buildings.Where(r => r > 0).Min();
            // Math.Round rounds half to even by default, so A=2, B=5 gives 5/2=2.5, which rounds
            // to 2, not 3. Negative ratios come out negative and are removed below.
            foreach (var i in buildings.Select(r => r == 0 ? 0 : (int)Math.Round(r / minRatio)).ToArray())
            {
                if (i > 0)
                {
                    arr.Add(i);
                }
            }

            return arr;
        }

        #region property

        /// <summary>
        /// อัตราส่วนของตึก A (อัตราส่วนเป็นจำนวน int)
        /// </summary>
        public double ARatio
        {
            get { return aRatio; }
            set
            {
                // Assigning an equal value raises no PropertyChanged event. The other five setters
                // follow the same rule.
                if (aRatio != value)
                {
                    aRatio = value;
                    OnPropertyChanged("ARatio");
                }
            }
        }
        /// <summary>
        /// The default of 1 gives every letter equal weight, the same state Reset restores.
        /// </summary>
        private double aRatio = 1;

        /// <summary>
        /// อัตราส่วนของตึก B (อัตราส่วนเป็นจำนวน int)
        /// </summary>
        public double BRatio
        {
            get { return bRatio; }
            set
            {
                if (bRatio != value)
                {
                    bRatio = value;
                    OnPropertyChanged("BRatio");
                }
            }
        }
        private double bRatio = 1;

        /// <summary>
        /// อัตราส่วนของตึก C (อัตราส่วนเป็นจำนวน int)
        /// </summary>
        public double CRatio
        {
            get { return cRatio; }
            set
            {
                if (cRatio != value)
                {
                    cRatio = value;
                    OnPropertyChanged("CRatio");
                }
            }
        }
        private double cRatio = 1;

        /// <summary>
        /// อัตราส่วนของตึก D (อัตราส่วนเป็นจำนวน int)
        /// </summary>
        public double DRatio
        {
            get { return dRatio; }
            set
            {
                if (dRatio != value)
                {
                    dRatio = value;
                    OnPropertyChanged("DRatio");
                }
            }
        }
        private double dRatio = 1;

        /// <summary>
        /// อัตราส่วนของตึก E (อัตราส่วนเป็นจำนวน int)
        /// </summary>
        public double ERatio
        {
            get { return eRatio; }
            set
            {
                if (eRatio != value)
                {
                    eRatio = value;
                    OnPropertyChanged("ERatio");
                }
            }
        }
        private double eRatio = 1;

        /// <summary>
        /// อัตราส่วนของตึก F (อัตราส่วนเป็นจำนวน int)
        /// </summary>
        public double FRatio
        {
            get { return fRatio; }
            set
            {
                if (fRatio != value)
                {
                    fRatio = value;
                    OnPropertyChanged("FRatio");
                }
            }
        }
        private double fRatio = 1;

        #endregion

        /// <summary>
        /// Tags other than the six upper-case letters match no case and change nothing. The int is
        /// stored as a double.
        /// </summary>
        public void AddRatio(string tag, int ratio)
        {
            switch (tag)
            {
                case "A":
                    ARatio = ratio;
                    break;
                case "B":
                    BRatio = ratio;
                    break;
                case "C":
                    CRatio = ratio;
                    break;
                case "D":
                    DRatio = ratio;
                    break;
                case "E":
                    ERatio = ratio;
                    break;
                case "F":
                    FRatio = ratio;
                    break;
            }
        }

        /// <summary>
        /// รีเซต ratio เป็น 1
        /// </summary>
        public void Reset()
        {
            // Each setter raises PropertyChanged only for ratios that were not already 1.
            ARatio = 1;
            BRatio = 1;
            CRatio = 1;
            DRatio = 1;
            ERatio = 1;
            FRatio = 1;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call means nothing is raised and no exception occurs when there
            // are no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

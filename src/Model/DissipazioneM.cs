/*
 * Fits a cubic polynomial of log10(T) against the raw reading A of dissipation items by least
 * squares, then finds the curve's inflection point and judges whether it is usable. Elab builds
 * the normal-equation sums into the shared arrays aPol and tPol. SolveLS solves that 4×4 system
 * with row and column swaps followed by elimination, and stores the coefficients in c0..c3.
 * SetIfGoodFlex and MFlex then grade the result. InterpolaT reads the same coefficients, so it
 * reflects only the last Elab call. Input parameters are XML-serialized with optional members,
 * while results raise change notifications and are kept out of XML.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using GalaSoft.MvvmLight;
using Sdmt.ViewModel;

namespace Sdmt.Model
{
    public class Dissipazione : ObservableObject
    {
        /// <summary>
        /// Number of unknown coefficients of the cubic (powers 0 to 3); it sizes every regression
        /// array and sets the minimum of four usable items Elab accepts.
        /// </summary>
        const int mPol = 4;  // polinomiali di terzo grado
        /// <summary>
        /// Coefficients of log10(T) = c0 + c1·A + c2·A² + c3·A³; they are zeroed at the start of
        /// each Elab and written by SolveLS.
        /// </summary>
        double c0 = 0, c1 = 0, c2 = 0, c3 = 0;
        /// <summary>
        /// Right-hand side of the normal equations: tPol[k] is the sum of log10(T)·A^k over usable
        /// items.
        /// </summary>
        double[] tPol = new double[mPol];
        /// <summary>
        /// Normal-equation matrix, where aPol[k,p] holds the sum of A^(k+p); SolveLS works on a
        /// copy and leaves it intact.
        /// </summary>
        double[,] aPol = new double[mPol, mPol];
        /// <summary>
        /// Solution vector from SolveLS, indexed by original coefficient position once column swaps
        /// are undone.
        /// </summary>
        double[] x = new double[mPol];

        /// <summary>
        /// Backing fields for the result properties; Elab writes them through the properties so
        /// bound views are notified.
        /// </summary>
        double aFlex;
        double pFlex;
        double tFlex;
        bool isGoodFlex;

        #region Parameters

        public double? ZmCAL { get; set; }

        /// <summary>
        /// XmlSerializer reads a public bool named after a member plus "Specified" to decide
        /// whether to write that member, so each nullable parameter is emitted only when it holds a
        /// value; the same pattern repeats below.
        /// </summary>
        public bool ZmCALSpecified
        {
            get
            {
                return ZmCAL.HasValue;
            }
        }

        public double? ZmAB { get; set; }

        public bool ZmABSpecified
        {
            get
            {
                return ZmAB.HasValue;
            }
        }

        public double? ZmC { get; set; }

        public bool ZmCSpecified
        {
            get
            {
                return ZmC.HasValue;
            }
        }

        /// <summary>
        /// Not nullable and without a Specified companion, so it is always written, as 0 when
        /// unset.
        /// </summary>
        public double ZD { get; set; }

        public double? Mh { get; set; }

        public bool MhSpecified
        {
            get
            {
                return Mh.HasValue;
            }
        }

        public double? U0 { get; set; }

        public bool U0Specified
        {
            get
            {
                return U0.HasValue;
            }
        }

        public double? ID { get; set; }

        public bool IDSpecified
        {
            get
            {
                return ID.HasValue;
            }
        }

        public double? OCR { get; set; }

        public bool OCRSpecified
        {
            get
            {
                return OCR.HasValue;
            }
        }

        public DateTime? TimeStart { get; set; }

        public bool TimeStartSpecified
        {
            get
            {
                return TimeStart.HasValue;
            }
        }

        public int? DeltaA { get; set; }

        public bool DeltaASpecified
        {
            get
            {
                return DeltaA.HasValue;
            }
        }

        public int? DeltaB { get; set; }

        public bool DeltaBSpecified
        {
            get
            {
                return DeltaB.HasValue;
            }
        }

        public double? BFinal { get; set; }

        public bool BFinalSpecified
        {
            get
            {
                return BFinal.HasValue;
            }
        }

        public DissipationOptions DissOptions { get; set; }
        public List<DissItem> DissList { get; set; }

        #endregion Parameters

        #region Results

        // Results

        [XmlIgnore]
        public double AFlex
        {
            get
            {
                return aFlex;
            }
            set
            {
                // Notifies only on a real change. Elab assigns AFlex twice, first the inflection
                // abscissa in raw A units and then a scaled or sentinel value, so listeners can
                // see both.
                if (aFlex != value)
                {
                    aFlex = value;
                    RaisePropertyChanged("AFlex");
                }
            }
        }

        [XmlIgnore]
        public double PFlex
        {
            get
            {
                return pFlex;
            }
            set
            {
                if (pFlex != value)
                {
                    pFlex = value;
                    RaisePropertyChanged("PFlex");
                }
            }
        }

        [XmlIgnore]
        public double TFlex
        {
            get
            {
                return tFlex;
            }
            set
            {
                if (tFlex != value)
                {
                    tFlex = value;
                    RaisePropertyChanged("TFlex");
                }
            }
        }

        [XmlIgnore]
        public bool IsGoodFlex
        {
            get
            {
                return isGoodFlex;
            }
            set
            {
                if (isGoodFlex != value)
                {
                    isGoodFlex = value;
                    RaisePropertyChanged("IsGoodFlex");
                }
            }
        }

        #endregion Results

        /// <summary>
        /// Creates empty options and an empty list so both members are non-null right after
        /// construction.
        /// </summary>
        public Dissipazione()
        {
            this.DissOptions = new DissipationOptions();
            this.DissList = new List<DissItem>();
        }

        /// <summary>
        /// Fits the curve to the acquisition items, derives the inflection time and pressure, and
        /// grades them. Returns false without touching the results when the collection is null or
        /// has three or fewer items with T above zero, and true otherwise. As a side effect it
        /// writes P0 into every item.
        /// </summary>
        public bool Elab(ObservableCollection<DissAcquisitionItem> DissItems, double calibDeltaA)
        {
            ViewModel.MainViewModel vm = CommonServiceLocator.ServiceLocator.Current.GetInstance<ViewModel.MainViewModel>();

            c0 = c1 = c2 = c3 = 0;

            // One usable item per unknown coefficient is the minimum, so four items with positive
            // T are required.
            if (DissItems == null || DissItems.Count((x) => x.T > 0) <= mPol - 1)
                return false;

            double[] a = new double[2 * mPol];
            double[] v = new double[DissItems.Count];
            double[] t = new double[DissItems.Count];

            // The instance's own DeltaA wins; calibDeltaA is used only when DeltaA is null.
            double deltaA = DeltaA ?? calibDeltaA;

            // riempio le liste di valori interpolati
            for (int i = 0; i < DissItems.Count; i++)
            {
                // Corrected pressure for each item is the reading in kPa minus ZmAB plus the delta
                // and ZmCAL, with missing offsets counted as 0. For example, A_kPa 150, ZmAB 20,
                // deltaA 10 and ZmCAL 5 give 145.
                DissItems[i].P0 = DissItems[i].A_kPa - ZmAB.GetValueOrDefault() + (deltaA + ZmCAL.GetValueOrDefault());
                // Negative corrected pressures are clamped to 0.
                if (DissItems[i].P0 < 0)
                {
                    DissItems[i].P0 = 0;
                }

                // The regression variable is the raw reading A, with log10(T) as the dependent
                // value; an item with T of zero or below yields -infinity or NaN here and is left
                // out of the sums.
                v[i] = DissItems[i].A;
                t[i] = Math.Log10(DissItems[i].T);
            }

            // inizializzo le sommatorie
            for (int k = 0; k < 2 * mPol; k++)
            {
                // The local array a is fresh, but tPol is a field that keeps the previous fit's
                // sums, so it must be reset on every call.
                a[k] = 0;
                if (k < mPol)
                    tPol[k] = 0;
            }

            for (int k = 0; k < mPol; k++)
            {
                for (int p = 1; p < mPol; p++)
                {
                    aPol[k, p] = 0;
                }
            }

            // calcolo le sommatorie
            for (int k = 0; k < 2 * mPol; k++)
            {
                for (int n = 0; n < DissItems.Count; n++)
                {
                    if (DissItems[n].T <= 0)
                        continue;

                    // a[k] collects power sums of A from A^0 (the usable-item count) up to A^7,
                    // the highest needed because matrix entries reach a[3+3].
                    a[k] = a[k] + Math.Pow(v[n], k);

                    if (k < mPol)
                        tPol[k] = tPol[k] + t[n] * Math.Pow(v[n], k);
                }
            }

            // imposto la matrice
            for (int k = 0; k < mPol; k++)
            {
                for (int p = 0; p < mPol; p++)
                {
                    // Least-squares normal matrix: row k, column p holds the sum of A^(k+p), so
                    // solving aPol·c = tPol minimizes the squared error of the cubic in log10(T).
                    aPol[k, p] = a[k + p];
                }
            }

            // risolvo equazione polinomiale di terzo grado con fattorizzazione completa LU per risolvere sistemi linearis
            SolveLS();

            // The second derivative 6·c3·A + 2·c2 is zero at this point. For example, c2 = -0.6
            // and c3 = 0.1 give A = 0.6/0.3 = 2. When c3 is 0 the division yields an infinite or
            // NaN value.
            AFlex = -c2 / (3 * c3);
            // log10 of the time at the inflection, evaluated from the fitted cubic.
            double ipoL = c0 + c1 * AFlex + c2 * Math.Pow(AFlex, 2) + c3 * Math.Pow(AFlex, 3);

            // An inflection whose time falls outside 10^-2 to 10^6 is rejected, and all three
            // results are set to -1.
            if (ipoL < -2.0 || ipoL > 6.0)
            {
                TFlex = -1;
                AFlex = -1.0;
                PFlex = -1.0;
            }
            else
            {
                // Converts the log back into a time, scales the abscissa by 100 (2 becomes 200),
                // and applies the same offset correction as P0 to get the inflection pressure.
                TFlex = Math.Pow(10, ipoL);
                AFlex = AFlex * 100;
                PFlex = AFlex - ZmAB.GetValueOrDefault() + (deltaA + ZmCAL.GetValueOrDefault());
            }

            // Runs after the results are set because its checks compare TFlex and AFlex with the
            // item data and reuse the coefficients.
            SetIfGoodFlex(DissItems);

            return true;
        }

        /// <summary>
        /// Evaluates the last fitted cubic with the argument in place of A and returns 10 raised to
        /// that value, i.e. a time. Before any successful Elab the coefficients are 0 and the
        /// result is 1. The returned value is never null despite the nullable type.
        /// </summary>
        public double? InterpolaT(double pressure)
        {
            double logT = c0 + c1 * pressure + c2 * Math.Pow(pressure, 2) + c3 * Math.Pow(pressure, 3);
            logT = Math.Pow(10, logT);
            return logT;
        }

        // risolve il sistema lineare con decomposizione LU con pivoting completo
        void SolveLS()
        {
            // Works on copies so that aPol and tPol survive the elimination.
            double[,] mA = new double[mPol, mPol];
            double[] mB = new double[mPol];

            for (int i = 0; i < mPol; i++)
            {
                for (int j = 0; j < mPol; j++)
                {
                    mA[i, j] = aPol[i, j];
                }
                mB[i] = tPol[i];
            }

            // mC records which original coefficient each column holds; column swaps permute it so
            // back substitution can store each solution at its original index.
            int[] mC = new int[mPol];
            for (int j = 0; j < mPol; j++)
                mC[j] = j;

            // Reorders rows and columns by entry magnitude before elimination. Row swaps carry the
            // right-hand side along and column swaps carry mC, so the system keeps the same
            // solution up to the recorded column order.
            for (int n = 0; n < mPol; n++)
            {
                double pivot = Math.Abs(mA[n, n]);
                int itemp = n;
                int jtemp = n;

                for (int i = n; i < mPol; i++)
                {
                    for (int j = n; j < mPol; j++)
                    {
                        if (Math.Abs(mA[i, j]) > pivot)
                        {
                            itemp = i;
                            jtemp = j;
                            pivot = Math.Abs(mA[i, j]);
                        }
                    }

                    if (itemp != n)
                        SwapRow(mA, mB, n, itemp);

                    if (jtemp != n)
                        SwapCol(mA, mC, n, jtemp);
                }
            }

            // Forward elimination subtracts multiples of row k from each row below it and applies
            // the same to mB, leaving an upper-triangular matrix. A zero diagonal entry would make
            // the coefficients infinite or NaN.
            for (int k = 0; k < mPol - 1; k++)
            {
                for (int i = k + 1; i < mPol; i++)
                {
                    double lik = mA[i, k] / mA[k, k];
                    for (int j = k; j < mPol; j++)
                    {
                        mA[i, j] = mA[i, j] - mA[k, j] * lik;
                    }
                    mB[i] = mB[i] - mB[k] * lik;
                }
            }

            x[mC[mPol - 1]] = mB[mPol - 1] / mA[mPol - 1, mPol - 1];
            // Back substitution runs from the last row up; each x index goes through mC so every
            // value lands at its original coefficient position.
            for (int i = mPol - 1; i >= 0; i--)
            {
                double somma = 0;
                for (int k = i + 1; k < mPol; k++)
                {
                    somma = somma + x[mC[k]] * mA[i, k];
                }
                x[mC[i]] = (mB[i] - somma) / mA[i, i];
            }

            // x[0..3] map to the constant, linear, quadratic and cubic terms because aPol rows
            // follow increasing powers of A.
            c0 = x[0];
            c1 = x[1];
            c2 = x[2];
            c3 = x[3];
        }

        /// <summary>
        /// Swaps columns j1 and j2 of mA together with the matching entries of mC, so the
        /// column-to-coefficient mapping stays correct.
        /// </summary>
        void SwapCol(double[,] mA, int[] mC, int j1, int j2)
        {
            double cc;
            int tenp;

            for (int i = 0; i < mPol; i++)
            {
                cc = mA[i, j1];
                mA[i, j1] = mA[i, j2];
                mA[i, j2] = cc;
            }
            tenp = mC[j1];
            mC[j1] = mC[j2];
            mC[j2] = tenp;
        }

        /// <summary>
        /// Swaps rows i1 and i2 of mA and of mB together, keeping each equation intact.
        /// </summary>
        void SwapRow(double[,] mA, double[] mB, int i1, int i2)
        {
            double cc;

            for (int i = 0; i < mPol; i++)
            {
                cc = mA[i1, i];
                mA[i1, i] = mA[i2, i];
                mA[i2, i] = cc;
            }
            cc = mB[i1];
            mB[i1] = mB[i2];
            mB[i2] = cc;
        }

        /// <summary>
        /// IsGoodFlex becomes true only when every check passes: TFlex lies strictly between the
        /// smallest and largest item T, AFlex is below the largest A_kPa, the cubic is monotonic,
        /// and its slope at the inflection is negative. Otherwise it is false. Sentinel results of
        /// -1 go through the same tests as any other value.
        /// </summary>
        private void SetIfGoodFlex(ObservableCollection<DissAcquisitionItem> DissItems)
        {
            if (DissItems.Min((x) => x.T) < TFlex)
            {
                if (TFlex < DissItems.Max((x) => x.T))
                {
                    if (AFlex < DissItems.Max((x) => x.A_kPa))
                    {
                        // The first derivative c1 + 2·c2·A + 3·c3·A² has no two distinct real
                        // roots when this discriminant is at most 0, so the cubic has no local
                        // maximum or minimum. For example, c1 = -2, c2 = 0.3 and c3 = -0.1 give
                        // 0.36 - 2.4 = -2.04.
                        if (Math.Pow(2 * c2, 2) - 4 * (3 * c3) * c1 <= 0)
                        {
                            if (MFlex() < 0.0)
                            {
                                IsGoodFlex = true;
                                return;
                            }
                        }
                    }
                }
            }

            IsGoodFlex = false;
        }

        /// <summary>
        /// Slope of the cubic at the inflection A = -c2/(3·c3), which simplifies to c1 -
        /// c2²/(3·c3); with the values above this is -2 - 0.09/(-0.3) = -1.7. It returns 0 when c3
        /// is 0, which fails the negative-slope test.
        /// </summary>
        private double MFlex()
        {
            if (c3 != 0)
                return c1 - 2 * Math.Pow(c2, 2) / (3 * c3) + Math.Pow(c2, 2) / (3 * c3);
            else
                return 0;
        }
    }

    /// <summary>
    /// Serialized pair of a time T and an integer reading A, both stored as XML attributes.
    /// </summary>
    public class DissItem
    {
        [XmlAttribute]
        public double T { get; set; }

        [XmlAttribute]
        public int A { get; set; }
    }
}

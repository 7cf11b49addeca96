/*
 * Holds stateless extension helpers. One rounds a DateTime down to a whole multiple of a TimeSpan.
 * Two pairs of lookups search the grid hierarchy (parent items with Strikes lists) and the
 * true-interval processings (Processings with Sismogrammi) by id or by depth. One helper walks a
 * WPF visual tree lazily. The helpers share no state and can be called in any order.
 */
using Sdmt.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ExtensionMethods
{
    public static class MyExtensions
{
        #region Model.CampioniMarks
        /// <summary>
        /// Tronca la data effettuando un ottimizzazione
        /// </summary>
        /// <param name="dateTime"></param>
        /// <param name="timeSpan"></param>
        /// <returns></returns>
        public static DateTime Truncate(this DateTime dateTime, TimeSpan timeSpan)
        {
            // A zero span returns the input unchanged; this also keeps the modulo below from
            // dividing by zero. For example, 10:37:45 truncated by 15 minutes loses the 7:45
            // remainder of ticks and becomes 10:30:00.
            if (timeSpan == TimeSpan.Zero) return dateTime;
            return dateTime.AddTicks(-(dateTime.Ticks % timeSpan.Ticks));
        }
        #endregion

        #region Tutte le trueintervals Regression
        /// <summary>
        /// Scans parents in order and returns the first Strikes entry whose ID matches. A null list
        /// or no match gives null.
        /// </summary>
        public static ElabTIListItem FindById(this ObservableCollection<ElabTIMainListItem> list, int id)
        {
            ElabTIListItem result = null;
            if (list != null)
                foreach (ElabTIMainListItem processing in list)
                {
                    foreach (ElabTIListItem listItem in processing.Strikes)
                    {
                        if (listItem.ID == id)
                        {
                            return listItem;
                        }
                    }
                }
            return result;
        }

        /// <summary>
        /// Dato un oggetto ricevuto da main grid, trova la colleczione degli ElabTIListItem da copiare facendo il duplex.
        /// </summary>
        /// <param name="mainList"></param>
        /// <param name="depth"></param>
        /// <returns></returns>
        public static List<ElabTIListItem> FindByDepth(this ObservableCollection<ElabTIMainListItem> mainList, double depth)
        {
            // Only the first parent whose ZRef equals depth exactly is used, and its Strikes list
            // is returned. The comparison is exact double equality, so a depth computed by another
            // path may miss. A null collection or no match gives an empty list.
            List<ElabTIListItem> result = new List<ElabTIListItem>();
            if (mainList != null)
                foreach (ElabTIMainListItem processing in mainList)
                {
                    if(processing.ZRef == depth)
                    {
                        result = processing.Strikes;
                        break;
                    }
                }
            return result;
        }

        /// <summary>
        /// Ottiene il parent di un item di tipo ElabTIListItem registrato in Strikes di ElabTIItemSource
        /// </summary>
        /// <param name="mainList">La collezione main grid</param>
        /// <param name="item">l'elemento di cui cercare il parent</param>
        /// <returns></returns>
        public static ElabTIMainListItem FindParent(this ObservableCollection<ElabTIMainListItem> mainList, ElabTIListItem item)
        {
            // Matches on ID, not on reference, so any item with the same ID finds the first parent
            // holding that ID. A null collection or a null item gives null.
            ElabTIMainListItem result = null;
            if (mainList != null && item != null)
                foreach (ElabTIMainListItem processing in mainList)
                {
                    foreach (ElabTIListItem listItem in processing.Strikes)
                    {
                        if (listItem.ID == item.ID)
                        {
                            return processing;
                        }
                    }
                }
            return result;
        }
        #endregion

        #region Tutte le trueintervals

        /// <summary>
        /// Here the id is compared with each item's FileNumber, and the first match across all
        /// processings is returned.
        /// </summary>
        public static SismogrammaTrueInterval FindById(this ListaElaborazioniTrueInterval list, int id)
        {
            SismogrammaTrueInterval result = null;
            if (list != null)
                foreach (ElaborazioneTrueInterval processing in list.Processings)
                {
                    foreach (SismogrammaTrueInterval sTI in processing.Sismogrammi)
                    {
                        if (sTI.FileNumber == id)
                        {
                            return sTI;
                        }
                    }
                }
            return result;
        }

        /// <summary>
        /// Unlike the grid overload, this collects the items of every processing whose Z matches
        /// exactly, in order. For example, two processings at Z 3.0 holding 2 and 3 items give 5
        /// items.
        /// </summary>
        public static List<SismogrammaTrueInterval> FindByDepth(this ListaElaborazioniTrueInterval list, double zRef)
        {
            List<SismogrammaTrueInterval> result = new List<SismogrammaTrueInterval>();
            if (list != null)
                foreach (ElaborazioneTrueInterval processing in list.Processings)
                {
                    if (processing.Z == zRef)
                    {
                        result.AddRange(processing.Sismogrammi);
                    }
                }
            return result;
        }
        #endregion

        #region Ottenere principalmente un figlio da un padre
        /// <summary>
        /// Depth-first and lazy: each matching child is yielded before its own descendants, and the
        /// search continues below children that do not match, so nested matches are all returned. A
        /// null root yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        #endregion

    }
}

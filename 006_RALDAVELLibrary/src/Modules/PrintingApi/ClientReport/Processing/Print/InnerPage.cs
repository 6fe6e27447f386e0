using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RALDAVEL.Library.Modules.PrintingApi.ClientReport.Processing.Print
{
    /// <summary>
    /// Instanz der Seite, wenn man den Inhalt (also MainContent) bearbeitet.
    /// </summary>
    public class InnerPage : Grid
    {
        #region Fields
        /// <summary>
        /// Page grid of three rows: head (auto), main content (star) and foot (auto); Children is
        /// redirected to the main content panel.
        /// </summary>
        private FrameworkElement HeadContent;
        private FrameworkElement FootContent;
        private StackPanel MainContent = new StackPanel(); 
        #endregion
        /// <param name="_width">Breite des Inhalts, ohne Rand</param>
        /// <param name="_height">Höhe des Inhalts, ohne Rand</param>
        public InnerPage(double _width, double _height)
            : base()
        {
            this.Width = _width;
            this.Height = _height;
            this.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            this.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            this.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            base.Children.Add(MainContent);
            Grid.SetRow(MainContent, 1);
        }
        /// <summary>
        /// Gibt die Höhe zurück, die im MainContent Container verfügbar ist.
        /// </summary>
        private double GetRemainingHeight()
        {
            double contenth = 0;
            double available = this.Height
                - (HeadContent != null ? HeadContent.DesiredSize.Height : 0)
                - (FootContent != null ? FootContent.DesiredSize.Height : 0);
            foreach (var t in this.Children)
            {
                contenth += ((UIElement)t).DesiredSize.Height;
            }
            // Clamped at zero so a negative result never lets an element through.
            return available - contenth < 0 ? 0 : available - contenth;
        }

        /// <summary>
        /// Fügt das Element zur Seite hinzu, wenn es in der Seite noch Platz hat.
        /// </summary>
        /// <returns>Hinzufügen erfolgreich</returns>
        public bool AddElementOnFit(FrameworkElement ContentItem)
        {
            // Width is forced to the page width before layout so the measured height reflects
            // wrapping at that width.
            ContentItem.Width = this.Width;
            ContentItem.UpdateLayout();
            // An element taller than the remaining height is rejected and not added.
            if (ContentItem.DesiredSize.Height > GetRemainingHeight())
            {
                return false;
            }
            this.Children.Add(ContentItem);
            return true;
        }

        #region Inner-Forwarding
        /// <summary>
        /// Kopfzeile der Page, also Index 0 bzw 1.
        /// </summary>
        public virtual FrameworkElement Head
        {
            get
            {
                return HeadContent;
            }
            set
            {
                // Replaces a previous head instead of adding a second element to row 0.
                if (base.Children.Contains(HeadContent))
                    base.Children.Remove(HeadContent);
                HeadContent = value;
                base.Children.Add(HeadContent);
                Grid.SetRow(HeadContent, 0);
            }
        }
        /// <summary>
        /// Datenansicht der Page. Darf nicht gesetzt werden, sondern nur die Elemente hinzugefügt werden. Setzen, wenn die Page bereits gefüllt wurde, kann zu Ungereimtheiten führen.
        /// Führt eventuell zu Layoutproblemen.
        /// </summary>
        public virtual UIElementCollection Children
        {
            get
            {
                // Hides the base Grid children; head and foot are added through base.Children to
                // stay outside the main content.
                return MainContent.Children;
            }
        }
        /// <summary>
        /// Fußzeile der Page, also der letzte Index vom Grid.
        /// </summary>
        public virtual FrameworkElement Foot
        {
            get
            {
                return FootContent;
            }
            set
            {
                // Replaces a previous foot so only one element occupies the last row.
                if (base.Children.Contains(FootContent))
                    base.Children.Remove(FootContent);
                FootContent = value;
                base.Children.Add(FootContent);
                Grid.SetRow(FootContent, 2);
            }
        }
        #endregion
    }
}

/*
 * A window that hosts a TimeRecordManipulationPage in its frame, built from the client, project,
 * colour, caption and reference passed in. The page is created after InitializeComponent, since
 * the frame only exists from then on, and it stays available to callers through the public Page
 * field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JB;
using JB.Collections;

namespace RENRAFEN.Modules.TimeRecord.Manipulation
{

    /// <summary>
    /// Interaktionslogik für TimeRecordManipulationWindow.xaml
    /// </summary>
    public partial class TimeRecordManipulationWindow : TR4LClientWindow
    {
        public TimeRecordManipulationPage Page;

        public TimeRecordManipulationWindow(  Int64 _ClientID
                                            , Int64 _ProjectID
                                            , Color _ProjectColor
                                            , String _ProjectCaption
                                            , String _ProjectReference
                                            )
        {
            InitializeComponent();
            
            Page = new TimeRecordManipulationPage(_ClientID, _ProjectID, _ProjectColor, _ProjectCaption, _ProjectReference);
            frame.Navigate(Page);
        }
    }
}

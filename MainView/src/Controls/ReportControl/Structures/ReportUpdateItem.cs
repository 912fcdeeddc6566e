/*
 * Message types for the report update pipeline. ReportUpdateItem carries one request together with
 * the date, engine, selected areas and flags it applies to. ChangedRenderItem describes a capture
 * whose visibility or load state changed. The Dispose methods of both Item types in this file have
 * empty bodies.
 */
using Core.Processes;
using Lib.Buffers;
using MainView.Controls.History.Structures;
using System;
using System.Collections.ObjectModel;
using UIControls.AreaSelector;

namespace MainView.Controls.ReportControl.Structures
{
    class UpdateItem : Item, IDisposable
    {
        public Item RequestedItem { get; set; }
        public HistoryFilter Filter { get; set; }
        public void Dispose()
        {
           
        }
    }
    class ReportUpdateItem : Item, IDisposable
    {
        public Item RequestedItem { get; set; }
        public DateTime SelectedDate { get; set; }
        public ProcessingEngine SelectedEngine { get; set; }
        /// <summary>
        /// ReportControlUpdateProcessor reads these as the areas a contour must intersect for its
        /// row to be counted.
        /// </summary>
        public ObservableCollection< SelectedRect> SelectedAreas { get; set; }

        public DateTime CaptureDateTime { get; set; }
        public bool IsFilterFaces { get; set; }

        public bool BlockDispose { get; set; }

        public void Dispose()
        {
         
        }
    }

    public class ChangedRenderItem
    {
        public DateTime CaptureDateTime { get; set; }

        public Boolean IsVisible { get; set; }
        public Boolean IsLoaded { get; set; }

        public Int64 Id { get; set; }
    }
}

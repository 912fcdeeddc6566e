/*
 * Area test for history entries: an entry matches only when each selected area intersects at least
 * one of its contours. No areas, or a null collection, matches everything. Example: with two areas
 * and contours touching only the first, the result is false. With at least one area and no
 * contours, the result is also false.
 */
using Lib.Ip;
using Lib.Tagging;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UIControls.AreaSelector;

namespace MainView.Controls.History.Updater
{
    class DataFilter
    {
        public static bool IsIntersected(List<Contour> contours, ObservableCollection<SelectedRect> selectedAreas)
        {
            if (selectedAreas != null)
            {
                var rectangles = selectedAreas.Select(n => n.Rectangle);
                foreach (var rect in rectangles)
                {
                    bool found = false;
                    foreach (Contour cont in contours)
                    {
                        found = Core.Tools.PolygonTest.IsIntersect(cont.ContourPoints.ToArray(), rect);
                        if (found)
                        {
                            break;
                        }
                    }
                    if (!found)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

    }
}

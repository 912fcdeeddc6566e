// Geometry helpers (C# Core.Wrapper.Statistics).
#include "Imaging.h"

#include <vector>
#include <opencv2/core.hpp>
#include <opencv2/imgproc.hpp>

// True when any of the points lies inside the polygon or on its border.
IMAGING_API bool IMAGING_CALL PolygonTest(const cv::Point *polygon, int polygonCount, const cv::Point2d *points, int pointCount)
{
    if (polygon == nullptr || points == nullptr || polygonCount <= 0)
    {
        return false;
    }
    std::vector<cv::Point> contour(polygon, polygon + polygonCount);
    for (int i = 0; i < pointCount; i++)
    {
        cv::Point2f point(static_cast<float>(points[i].x), static_cast<float>(points[i].y));
        if (cv::pointPolygonTest(contour, point, false) >= 0)
        {
            return true;
        }
    }
    return false;
}

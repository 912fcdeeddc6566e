// Geometry helpers (C# Core.Wrapper.Statistics).
#include "Imaging.h"

#include <vector>
#include <opencv2/core.hpp>
#include <opencv2/imgproc.hpp>

// True when the polygon overlaps one of the areas: the points come four by four, the corners of one area each.
IMAGING_API bool IMAGING_CALL PolygonTest(const cv::Point *polygon, int polygonCount, const cv::Point2d *points, int pointCount)
{
    if (polygon == nullptr || points == nullptr || polygonCount <= 0)
    {
        return false;
    }
    std::vector<cv::Point> contour(polygon, polygon + polygonCount);
    for (int i = 0; i + 4 <= pointCount; i += 4)
    {
        std::vector<cv::Point2f> corners;
        for (int k = i; k < i + 4; k++)
        {
            corners.emplace_back(static_cast<float>(points[k].x), static_cast<float>(points[k].y));
            // an area corner inside the outline
            if (cv::pointPolygonTest(contour, corners.back(), false) >= 0)
            {
                return true;
            }
        }
        // an outline edge inside the area or crossing it (a point of the outline is an edge of length 0)
        cv::Rect area = cv::boundingRect(corners);
        for (int k = 0; k < polygonCount; k++)
        {
            cv::Point from = polygon[k];
            cv::Point to = polygon[(k + 1) % polygonCount];
            if (cv::clipLine(area, from, to))
            {
                return true;
            }
        }
    }
    return false;
}

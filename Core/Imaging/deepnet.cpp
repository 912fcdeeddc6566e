// Network input of C# Core.Analyzer.DeepNet.DeepNetwork: a region of an image as size x size gray bytes.
#include "Imaging.h"

#include <opencv2/core.hpp>
#include <opencv2/imgproc.hpp>

// Crops the region (clipped to the image), converts it to gray and scales it to size x size into pixels
// (size * size bytes, row by row). False when the image is empty or the region lies outside it.
IMAGING_API bool IMAGING_CALL ExtractGrayRegion(cv::Mat *mat, int x, int y, int width, int height, int size, uchar *pixels)
{
    if (mat == nullptr || mat->empty() || pixels == nullptr || size <= 0)
    {
        return false;
    }
    try
    {
        cv::Rect region = cv::Rect(x, y, width, height) & cv::Rect(0, 0, mat->cols, mat->rows);
        if (region.empty())
        {
            return false;
        }
        cv::Mat gray;
        switch (mat->channels())
        {
        case 3:
            cv::cvtColor((*mat)(region), gray, cv::COLOR_BGR2GRAY);
            break;
        case 4:
            cv::cvtColor((*mat)(region), gray, cv::COLOR_BGRA2GRAY);
            break;
        default:
            gray = (*mat)(region);
            break;
        }
        cv::Mat scaled(size, size, CV_8UC1, pixels);
        cv::resize(gray, scaled, scaled.size(), 0, 0, cv::INTER_AREA);
        return true;
    }
    catch (const cv::Exception &)
    {
        return false;
    }
}

// Motion detection by background difference (C# Core.Analysis.DiffAnalyzer).
#include "Imaging.h"

#include <algorithm>
#include <vector>
#include <opencv2/core.hpp>
#include <opencv2/imgproc.hpp>

// Layout of the C# struct DetectionResults: its bool fields are marshalled as 4-byte BOOL.
struct DetectionResults
{
    double MeanIntensity;
    double StdDevIntensity;
    int32_t IsFaceDetected;
    double DiffInPercent;
    int32_t IsDiffDetected;
};

struct Analyzer
{
    cv::Mat background; // running average of the gray frames, CV_32F
    std::vector<std::vector<cv::Point>> contours;
    DetectionResults results = {};
};

// Share of each new frame in the background.
static const double BackgroundRate = 0.05;

IMAGING_API Analyzer *IMAGING_CALL CreateAnalyzer()
{
    return new Analyzer();
}

IMAGING_API bool IMAGING_CALL DisposeAnalyzer(Analyzer *analyzer)
{
    if (analyzer == nullptr)
    {
        return false;
    }
    delete analyzer;
    return true;
}

// minObjectSizePerc: contours smaller than this % of the frame are dropped.
// thresholdInPerc: a pixel has changed when it differs from the background by more than this % of 255.
// Returns true on error.
IMAGING_API bool IMAGING_CALL AnalyzeImage(Analyzer *analyzer, cv::Mat *image, double minObjectSizePerc, double thresholdInPerc, int *diffContourCount)
{
    if (analyzer == nullptr || image == nullptr || image->empty())
    {
        return true;
    }
    try
    {
        *diffContourCount = 0;
        analyzer->contours.clear();
        analyzer->results = {};

        cv::Mat gray;
        if (image->channels() == 3)
        {
            cv::cvtColor(*image, gray, cv::COLOR_BGR2GRAY);
        }
        else if (image->channels() == 4)
        {
            cv::cvtColor(*image, gray, cv::COLOR_BGRA2GRAY);
        }
        else
        {
            image->copyTo(gray);
        }
        cv::GaussianBlur(gray, gray, cv::Size(5, 5), 0);

        if (analyzer->background.empty() || analyzer->background.size() != gray.size())
        {
            gray.convertTo(analyzer->background, CV_32F);
            return false;
        }

        cv::Mat background, diff, mask;
        analyzer->background.convertTo(background, CV_8U);
        cv::absdiff(gray, background, diff);
        cv::threshold(diff, mask, thresholdInPerc * 255.0 / 100.0, 255, cv::THRESH_BINARY);
        cv::Mat kernel = cv::getStructuringElement(cv::MORPH_RECT, cv::Size(3, 3));
        cv::morphologyEx(mask, mask, cv::MORPH_OPEN, kernel);
        cv::dilate(mask, mask, kernel, cv::Point(-1, -1), 2);

        std::vector<std::vector<cv::Point>> contours;
        cv::findContours(mask, contours, cv::RETR_EXTERNAL, cv::CHAIN_APPROX_SIMPLE);
        double frameArea = static_cast<double>(gray.rows) * gray.cols;
        double minArea = minObjectSizePerc * frameArea / 100.0;
        for (auto &contour : contours)
        {
            if (cv::contourArea(contour) >= minArea)
            {
                analyzer->contours.push_back(contour);
            }
        }

        analyzer->results.DiffInPercent = cv::countNonZero(mask) * 100.0 / frameArea;
        analyzer->results.IsDiffDetected = analyzer->contours.empty() ? 0 : 1;
        *diffContourCount = static_cast<int>(analyzer->contours.size());

        cv::accumulateWeighted(gray, analyzer->background, BackgroundRate);
        return false;
    }
    catch (const cv::Exception &)
    {
        return true;
    }
}

// contourSizes[i] = number of points of contour i, for i < arraySize.
IMAGING_API void IMAGING_CALL GetResults(Analyzer *analyzer, DetectionResults *results, int *contourSizes, int arraySize)
{
    if (analyzer == nullptr || results == nullptr)
    {
        return;
    }
    *results = analyzer->results;
    int count = std::min(arraySize, static_cast<int>(analyzer->contours.size()));
    for (int i = 0; i < count; i++)
    {
        contourSizes[i] = static_cast<int>(analyzer->contours[i].size());
    }
}

// Copies contour contourIndex (frame coordinates) into points, sized by GetResults.
IMAGING_API void IMAGING_CALL GetContourPoints(Analyzer *analyzer, cv::Point *points, int contourIndex)
{
    if (analyzer == nullptr || points == nullptr || contourIndex < 0 || contourIndex >= static_cast<int>(analyzer->contours.size()))
    {
        return;
    }
    const auto &contour = analyzer->contours[contourIndex];
    std::copy(contour.begin(), contour.end(), points);
}

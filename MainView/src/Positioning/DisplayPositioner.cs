/*
 * Moves 3D video displays and picks one of them, by rewriting each display's Transformation3D as a
 * plain translation built from offset values. The step-wise methods work out per-frame increments,
 * apply each frame to the displays and sleep between frames, so they block their caller for the
 * length of the animation. TranslateTransformGrid drives all displays toward target points through
 * ChangePos until every axis has arrived. GetActive, GetFront and GetDisplay read the displays on
 * the dispatcher and return one of them, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Media3D;
using MainView.Controls.VideoDisplay;
using MainView.Helper;

namespace MainView.Positioning
{
    internal class DisplayPositioner
    {
        /// <summary>
        /// Shifts every display down by step on Y in one pass, with no animation. The new transform
        /// holds only the old offsets, so any rotation or scale in the previous transform is
        /// dropped; an offset of (2, 5, 0) with step 1.5 becomes (2, 3.5, 0).
        /// </summary>
        public static void TranslateTransform(IEnumerable<ViewPort3DAndViewModel> viewModels, double step)
        {
            foreach (var viewModel in viewModels)
            {
                Matrix3D transformationMatrix = viewModel.ChildControlVM.Transformation3D.Value;
                double newY = transformationMatrix.OffsetY - step;

                viewModel.ChildControlVM.Transformation3D = new TranslateTransform3D(transformationMatrix.OffsetX, newY, transformationMatrix.OffsetZ);
            }
        }

        /// <summary>
        /// Swings each display's position around centerPoint about the X axis by angle degrees, the
        /// unit AxisAngleRotation3D takes. Only the position turns, since the result is stored as a
        /// translation. Example: centre (0,0,0), offset (0,0,10) and angle 90 give (0,-10,0).
        /// </summary>
        public static void RotateTransform(IEnumerable<ViewPort3DAndViewModel> viewModels, Point3D centerPoint, double angle)
        {
            // Create rotation transformation
            RotateTransform3D rotateTransform = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1, 0, 0), angle), centerPoint);

            foreach (var viewModel in viewModels)
            {
                // Get current transformation matrix
                Matrix3D transformationMatrix = viewModel.ChildControlVM.Transformation3D.Value;

                // Extract offset components into a Point3D
                Point3D originalPoint = new Point3D(transformationMatrix.OffsetX, transformationMatrix.OffsetY, transformationMatrix.OffsetZ);

                // Apply rotation transformation to the original point
                Point3D rotatedPoint = rotateTransform.Transform(originalPoint);

                // Create new translation transformation based on rotated point
                TranslateTransform3D rotatedTransform = new TranslateTransform3D(rotatedPoint.X, rotatedPoint.Y, rotatedPoint.Z);

                // Assign the new transformation to the viewModel
                viewModel.ChildControlVM.Transformation3D = rotatedTransform;
            }
        }


        /// <summary>
        /// Animates one display along X to the absolute xPos while keeping Y and Z. The start
        /// offsets are read once on the dispatcher and every frame is computed from them, so frame
        /// i lands at currX + i*stepX. Example: currX 0, xPos 10, stepCount 5 gives stepX 2 and
        /// frames at 2, 4, 6, 8, 10, about 10 ms apart. With stepCount 0 the loop never runs and
        /// nothing moves.
        /// </summary>
        public static void TranslateTransformX(ViewPort3DAndViewModel viewModel, double xPos, double stepCount)
        {
            int waitTime = 10;

            double currX = 0;
            double currY = 0;
            double currZ = 0;

            DispatcherService.Invoke(() =>
            {
                currX = viewModel.ChildControlVM.Transformation3D.Value.OffsetX;
                currY = viewModel.ChildControlVM.Transformation3D.Value.OffsetY;
                currZ = viewModel.ChildControlVM.Transformation3D.Value.OffsetZ;
            });

            double stepX = (xPos - currX) / stepCount;

            // A whole stepCount ends exactly on xPos, but a fractional one stops short: 2.5 runs i
            // = 1 and 2 only, ending at 80% of the way.
            for (int i = 1; i <= stepCount; i++)
            {
                DispatcherService.Invoke(() =>
                {
                    viewModel.ChildControlVM.Transformation3D = new TranslateTransform3D(currX + i * stepX, currY, currZ);
                });

                // Sleeping here blocks the calling thread for about stepCount × 10 ms in total,
                // plus dispatch time.
                Thread.Sleep(waitTime);
            }
        }


        /// <summary>
        /// Same per-frame scheme as the single-display TranslateTransformX, but on all three axes,
        /// so the display travels in a straight line to targetPos. Example: start (0,0,0), target
        /// (4,2,-6) and stepCount 2 give frames at (2,1,-3) and (4,2,-6).
        /// </summary>
        public static void TranslateTransform(ViewPort3DAndViewModel viewModel, Point3D targetPos, double stepCount)
        {
            int waitTime = 10;

            double currX = 0;
            double currY = 0;
            double currZ = 0;

            DispatcherService.Invoke(() =>
            {
                currX = viewModel.ChildControlVM.Transformation3D.Value.OffsetX;
                currY = viewModel.ChildControlVM.Transformation3D.Value.OffsetY;
                currZ = viewModel.ChildControlVM.Transformation3D.Value.OffsetZ;
            });

            double stepX = (targetPos.X - currX) / stepCount;
            double stepY = (targetPos.Y - currY) / stepCount;
            double stepZ = (targetPos.Z - currZ) / stepCount;


            for (int i = 1; i <= stepCount; i++)
            {
                // newPos is a fresh local on each iteration, so the delegate handed to Invoke
                // captures this frame's point.
                Point3D newPos = new Point3D(currX + i * stepX, currY + i * stepY, currZ + i * stepZ);

                DispatcherService.Invoke(() =>
                {
                    viewModel.ChildControlVM.Transformation3D = new TranslateTransform3D(newPos.X, newPos.Y, newPos.Z);
                });

                Thread.Sleep(waitTime);
            }
        }

        /// <summary>
        /// Moves every display to the same absolute X, using the first display's X as the common
        /// start, while each display keeps its own Y and Z, reread every frame. The sleep sits
        /// inside the inner loop, so a run takes about stepCount × count × 10 ms. An empty list
        /// throws ArgumentOutOfRangeException at viewModels[0].
        /// </summary>
        public static void TranslateTransformX(List<ViewPort3DAndViewModel> viewModels, double targetX, double stepCount)
        {
            int waitTime = 10;

            // Get the current position of the first viewModel
            double currentX = viewModels[0].ChildControlVM.Transformation3D.Value.OffsetX;

            // Calculate the step for each iteration
            double stepX = (targetX - currentX) / stepCount;

            // Iterate over the number of steps
            for (int i = 1; i <= stepCount; i++)
            {
                // Apply the transformation to each viewModel
                foreach (var viewModel in viewModels)
                {
                    double currentY = viewModel.ChildControlVM.Transformation3D.Value.OffsetY;
                    double currentZ = viewModel.ChildControlVM.Transformation3D.Value.OffsetZ;
                    viewModel.ChildControlVM.Transformation3D = new TranslateTransform3D(
                        currentX + i * stepX, // new X
                        currentY, // unchanged Y
                        currentZ  // unchanged Z
                    );
                    Thread.Sleep(waitTime);
                }
            }
        }

        /// <summary>
        /// Shifts all displays by distance on X relative to wherever they are, because every frame
        /// adds stepSize to the X offset read again inside the dispatcher call. All displays move
        /// in the same call, so they stay in step. Example: distance 10 and stepCount 5 give five
        /// 2-unit moves 20 ms apart.
        /// </summary>
        public static void TranslateX(List<ViewPort3DAndViewModel> viewModels, double distance, double stepCount)
        {
            int waitTime = 20;

            double stepSize = distance / stepCount;
            // Counting from 0 with < rounds the number of moves up for a fractional stepCount: 2.5
            // gives three moves of distance/2.5, which is 1.2 × distance in total.
            for (int i = 0; i < stepCount; i++)
            {
                DispatcherService.Invoke(() =>
                {
                    foreach (var viewModel in viewModels)
                    {
                        double currentY = viewModel.ChildControlVM.Transformation3D.Value.OffsetY;
                        double currentZ = viewModel.ChildControlVM.Transformation3D.Value.OffsetZ;
                        double currentX = viewModel.ChildControlVM.Transformation3D.Value.OffsetX;
                        viewModel.ChildControlVM.Transformation3D = new TranslateTransform3D(
                            currentX + stepSize, // new X
                            currentY, // unchanged Y
                            currentZ  // unchanged Z
                            );
                    }
                });
                Thread.Sleep(waitTime);
            }

            // Holds the caller for a further 200 ms after the last frame, so whatever the caller
            // does next starts only after this pause.
            Thread.Sleep(200);
        }

        /// <summary>
        /// Y counterpart of TranslateX: moves every display by distance relative to its current Y,
        /// using the same frame count, the same 20 ms spacing and the same 200 ms pause at the end.
        /// </summary>
        public static void TranslateY(List<ViewPort3DAndViewModel> viewModels, double distance, double stepCount)
        {
            int waitTime = 20;

            double stepSize = distance / stepCount;
            for (int i = 0; i < stepCount; i++)
            {
                DispatcherService.Invoke(() =>
                {
                    foreach (var viewModel in viewModels)
                    {
                        double currentY = viewModel.ChildControlVM.Transformation3D.Value.OffsetY;
                        double currentZ = viewModel.ChildControlVM.Transformation3D.Value.OffsetZ;
                        double currentX = viewModel.ChildControlVM.Transformation3D.Value.OffsetX;

                        viewModel.ChildControlVM.Transformation3D = new TranslateTransform3D(
                        currentX, // unchanged X
                        currentY + stepSize, // new Y
                        currentZ  // unchanged Z
                        );
                    }
                });
                Thread.Sleep(waitTime);
            }

            Thread.Sleep(200);
        }

        /// <summary>
        /// Relative Z move done one display at a time. Each display covers the whole distance in
        /// its own stepCount frames, 10 ms apart, before the next one starts, and there is no pause
        /// at the end. Example: two displays, distance 6 and stepCount 3 move the first to +2, +4,
        /// +6 and only then the second.
        /// </summary>
        public static void TranslateZSingle(List<ViewPort3DAndViewModel> viewModels, double distance, double stepCount)
        {
            int waitTime = 10;

            double stepSize = distance / stepCount;
            foreach (var viewModel in viewModels)
            {
                for (int i = 0; i < stepCount; i++)
                {
                    DispatcherService.Invoke(() =>
                    {
                        double currentY = viewModel.ChildControlVM.Transformation3D.Value.OffsetY;
                        double currentZ = viewModel.ChildControlVM.Transformation3D.Value.OffsetZ;
                        double currentX = viewModel.ChildControlVM.Transformation3D.Value.OffsetX;
                        viewModel.ChildControlVM.Transformation3D = new TranslateTransform3D(
                            currentX, // unchanged X
                            currentY, // unchanged Y
                            currentZ + stepSize // new Z
                        );
                    });
                    Thread.Sleep(waitTime);
                }
            }
        }

        /// <summary>
        /// Moves all displays together by distance relative to their current Z, in the same way
        /// TranslateX works on X.
        /// </summary>
        public static void TranslateZ(List<ViewPort3DAndViewModel> viewModels, double distance, double stepCount)
        {
            int waitTime = 20;

            double stepSize = distance / stepCount;
            for (int i = 0; i < stepCount; i++)
            {
                DispatcherService.Invoke(() =>
                {
                    foreach (var viewModel in viewModels)
                    {
                        double currentY = viewModel.ChildControlVM.Transformation3D.Value.OffsetY;
                        double currentZ = viewModel.ChildControlVM.Transformation3D.Value.OffsetZ;
                        double currentX = viewModel.ChildControlVM.Transformation3D.Value.OffsetX;
                        viewModel.ChildControlVM.Transformation3D = new TranslateTransform3D(currentX, currentY, currentZ + stepSize);
                    }
                });
                Thread.Sleep(waitTime);
            }

            Thread.Sleep(200);
        }

        /// <summary>
        /// Y version of the list TranslateTransformX. Every display goes to the absolute targetY,
        /// starting from the first display's Y and keeping its own X and Z, with one 10 ms sleep
        /// per display per frame.
        /// </summary>
        public static void TranslateTransformY(List<ViewPort3DAndViewModel> viewModels, double targetY, double stepCount)
        {
            int waitTime = 10;

            // Get the current position of the first viewModel
            double currentY = viewModels[0].ChildControlVM.Transformation3D.Value.OffsetY;

            // Calculate the step for each iteration
            double stepY = (targetY - currentY) / stepCount;

            // Iterate over the number of steps
            for (int i = 1; i <= stepCount; i++)
            {
                // Apply the transformation to each viewModel
                foreach (var viewModel in viewModels)
                {
                    double currentX = viewModel.ChildControlVM.Transformation3D.Value.OffsetX;
                    double currentZ = viewModel.ChildControlVM.Transformation3D.Value.OffsetZ;
                    viewModel.ChildControlVM.Transformation3D = new TranslateTransform3D(
                        currentX, // unchanged X
                        currentY + i * stepY, // new Y
                        currentZ  // unchanged Z
                    );
                    Thread.Sleep(waitTime);
                }
            }
        }

        /// <summary>
        /// Moves every display to the absolute targetZ, starting from the first display's Z read on
        /// the dispatcher. Each display is written in its own dispatcher call, so within a frame
        /// the displays move one after another with 10 ms between them.
        /// </summary>
        public static void TranslateTransformZ(List<ViewPort3DAndViewModel> viewModels, double targetZ, double stepCount)

        {
            int waitTime = 10;

            // Get the current position of the first viewModel
            double currZ = 0;

            DispatcherService.Invoke(() =>
            {
                currZ = viewModels[0].ChildControlVM.Transformation3D.Value.OffsetZ;
            });

            // Calculate the step for each iteration
            double stepZ = (targetZ - currZ) / stepCount;

            // Iterate over the number of steps
            for (int i = 1; i <= stepCount; i++)
            {
                // Apply the transformation to each viewModel
                foreach (var viewModel in viewModels)
                {
                    DispatcherService.Invoke(() =>
                    {
                        double currentX = viewModel.ChildControlVM.Transformation3D.Value.OffsetX;
                        double currentY = viewModel.ChildControlVM.Transformation3D.Value.OffsetY;
                        viewModel.ChildControlVM.Transformation3D = new TranslateTransform3D(
                            currentX, // unchanged X
                            currentY, // unchanged Y
                            currZ + i * stepZ  // new Z
                        );
                    });
                    Thread.Sleep(waitTime);
                }
            }
        }



        /// <summary>
        /// Places each display at its target X and Y and at the Z of a generated start layout, then
        /// steps every axis toward its target by stepsize per frame until one pass finds that all
        /// displays have arrived. X and Y are already on target, so in the loop normally only Z has
        /// distance left and the displays move in depth into place. The first block is indexed by
        /// viewPortAndVMs.Count and the loop by targetPositions.Count, so the two lists must be the
        /// same length.
        /// </summary>
        public static void TranslateTransformGrid(List<ViewPort3DAndViewModel> viewPortAndVMs, List<Point3D> targetPositions, double stepsize)
        {
            // Only the Z of each generated start point is used.
            var startPositions = PositionCalculator.Generate(targetPositions.Count, width: 40, depth: -41, height: -25);
            DispatcherService.Invoke(() =>
            {
                for (int i = 0; i < viewPortAndVMs.Count; i++)
                {
                    viewPortAndVMs[i].ChildControlVM.Transformation3D = new TranslateTransform3D(
                    targetPositions[i].X,
                    targetPositions[i].Y,
                    startPositions[i].Z
                    );
                }
            });

            bool isReached;
            do
            {
                // Reset on each pass. Any axis that ChangePos reports as still moving sets it
                // false inside the dispatcher call, and then the loop repeats.
                isReached = true;

                DispatcherService.Invoke(() =>
                {
                    try
                    {
                        for (int i = 0; i < targetPositions.Count; i++)
                        {
                            Point3D target = targetPositions[i];
                            ViewPort3DAndViewModel scrLiveViewModel = viewPortAndVMs[i];

                            Matrix3D trans = scrLiveViewModel.ChildControlVM.Transformation3D.Value;

                            double currX = trans.OffsetX;
                            double currY = trans.OffsetY;
                            double currZ = trans.OffsetZ;

                            double newX = currX;
                            double newY = currY;
                            double newZ = currZ;
                            if (!ChangePos(currX, target.X, ref newX, stepsize))
                            {
                                isReached = false;
                            }

                            if (!ChangePos(currY, target.Y, ref newY, stepsize))
                            {
                                isReached = false;
                            }

                            if (!ChangePos(currZ, target.Z, ref newZ, stepsize))
                            {
                                isReached = false;
                            }
                            scrLiveViewModel.ChildControlVM.Transformation3D = new TranslateTransform3D(newX,newY,newZ);
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception goes to ErrorHandler and ends the current pass, so displays
                        // after the failing index are not moved in this pass.
                        Exceptions.ErrorHandler.Handle(e,false);
                    }

                });
                // Each pass is one animation frame, about 10 ms apart. An axis at distance d from
                // its target needs about d / stepsize passes.
                Thread.Sleep(10);
            } while (!isReached);
        }

        /// <summary>
        /// Moves old one stepsize toward target and writes the result into newPos, snapping to
        /// target once the step lands within stepsize of it. It returns false only while the axis
        /// is still moving, so the pass that snaps already reports arrival. Example with target 5
        /// and stepsize 2: from 0, newPos is 2 and (2-5)² = 9 &gt; 4, so it returns false; from 2,
        /// newPos is 4 and (4-5)² = 1 ≤ 4, so it snaps to 5 and returns true. When old equals
        /// target, newPos keeps the value the caller set beforehand.
        /// </summary>
        private static bool ChangePos(double old, double target, ref double newPos, double stepsize)
        {
            bool isReached = true;
            if (old != target)
            {
                newPos = target - old > 0 ? old + stepsize : old - stepsize;
                // Comparing the squared distance with the squared step is the same test as |newPos
                // - target| <= stepsize.
                if ((newPos - target) * (newPos - target) <= stepsize * stepsize) // Abstand kleiner als Schritt
                {
                    newPos = target;
                }
                else
                {
                    isReached = false;
                }
            }

            return isReached;
        }

        /// <summary>
        /// Stacks the displays in list order along Y at centerPoint's X and Z, distance apart,
        /// starting totalHeight/2 below centerPoint.Y, with no animation. Example: three displays,
        /// distance 10 and centre Y 0 give totalHeight 30, startY -15 and Y values -15, -5 and 5.
        /// </summary>
        public static void OrderVertical(List<ViewPort3DAndViewModel> viewModels, Point3D centerPoint, double distance)
        {
            int count = viewModels.Count;
            double totalHeight = distance * count;

            // Calculate the starting Y position
            double startY = centerPoint.Y - totalHeight / 2;

            for (int i = 0; i < count; i++)
            {
                var vm = viewModels[i];
                // vm and newY are per-iteration locals, so each delegate sets its own display to
                // its own Y.
                double newY = startY + (i * distance);
                
                DispatcherService.Invoke(() =>
                {
                    vm.ChildControlVM.Transformation3D = new TranslateTransform3D(
                    centerPoint.X, // unchanged X
                    newY, // new Y
                    centerPoint.Z // unchanged Z
                    );
                });
            }
        }

        /// <summary>
        /// Returns the display whose VideoDisplayViewModel has the largest DiffPerc, read on the
        /// dispatcher. Because the test is &gt;=, a later display wins a tie, and since MaxDiff
        /// starts at 0 a DiffPerc of 0 is enough to be picked. An empty list, or one where every
        /// DiffPerc is below 0, gives null.
        /// </summary>
        public static ViewPort3DAndViewModel GetActive(List<ViewPort3DAndViewModel> viewModels)
        {
            ViewPort3DAndViewModel activeDisplay = null;
            double MaxDiff = 0;
            DispatcherService.Invoke(() =>
            {
                foreach (var viewModel in viewModels)
                {
                    VideoDisplayViewModel vm = viewModel.ChildControlVM.ContentViewModel as VideoDisplayViewModel;
                    if (vm.DiffPerc >= MaxDiff)
                    {
                        MaxDiff = vm.DiffPerc;
                        activeDisplay = viewModel;
                    }
                }
            });


            return activeDisplay;
        }

        /// <summary>
        /// Sorts by Z offset in ascending order and takes the last entry, so the display with the
        /// largest OffsetZ is returned. OrderBy is stable, so among equal Z values the one latest
        /// in the list wins. An empty list gives null.
        /// </summary>
        public static ViewPort3DAndViewModel GetFront(List<ViewPort3DAndViewModel> viewModels)
        {
            List<ViewPort3DAndViewModel> ordered = null;

            DispatcherService.Invoke(() =>
            {
                // Ordnen nach Z-Achse (nach hinten/vorne)
                ordered = viewModels.OrderBy(n => n.ChildControlVM.Transformation3D.Value.OffsetZ).ToList();
            });
            // Rückgabe des vordersten ViewModels
            return ordered.LastOrDefault();
        }

        /// <summary>
        /// Returns the first display whose content's ContentId equals deviceId, or null if none
        /// does. The ?. operator turns a missing ContentViewModel into null, so such displays are
        /// skipped, unless deviceId itself is null, in which case they match.
        /// </summary>
        public static ViewPort3DAndViewModel GetDisplay(List<ViewPort3DAndViewModel> viewModels, string deviceId)
        {
            ViewPort3DAndViewModel display = null;

            DispatcherService.Invoke(() =>
            {
                display = viewModels.FirstOrDefault(n => n.ChildControlVM.ContentViewModel?.ContentId == deviceId);
            });
            return display;
        }
    }
}

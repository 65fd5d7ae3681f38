/*
 * Tracks matching-template data for the active profile and the folder where its templates are kept
 * on disk. Teaching fills that folder by running the inspection manager's template algorithms, and
 * deletion removes it. SwitchProfile replaces the profile data under a lock and points the
 * matching sub-algorithm at the new folder. SwitchProfile, DeleteData and a successful TeachData
 * then call RefreshTemplateDataState, which combines a disk check with the engine's state and
 * sub-state into flags and raises TemplateDataStateChanged on the calling thread.
 */
using System;
using HR600Algorithm;
using DorviTro.Core.Diagnostics;

namespace HR600DemoAppUEye.Processing
{
    internal class MatchingTemplateDataManager
    {
        private readonly Engine _engine;
        private readonly InspectionManager _inspectionManager;
        /// <summary>
        /// Guards _data; both SwitchProfile and the Data getter take it.
        /// </summary>
        private readonly object _dataLock = new object();

        private ProfileMatchingData _data;
        /// <summary>
        /// Written only by RefreshTemplateDataState and read without the lock.
        /// </summary>
        private MatchingTemplateDataInformations _templateDataState;

        internal MatchingTemplateDataManager (Engine engine, InspectionManager inspectionManager)
        {
            _inspectionManager = inspectionManager;
            // The base path is copied once here; later changes go through the public setter.
            MatchingTemplatesBasePath = _inspectionManager.MatchingTemplatesPath;
            _engine = engine;
            _engine.StateChanged += engine_StateChanged;
            _engine.SubStateChanged += engine_StateChanged;
        }

        public MatchingTemplateDataInformations TemplateDataState
        {
            get
            {
                return _templateDataState;
            }
        }

        public ProfileMatchingData Data
        {
            get
            {
                lock (_dataLock)
                {
                    // Hands out a clone taken under the lock rather than the stored instance, and
                    // null when no profile is set.
                    return _data == null ? null : _data.Clone();
                }
            }
        }

        public bool TeachingDataExists { get; private set; }

        public string MatchingTemplatesBasePath { get; set; }

        /// <summary>
        /// Builds "&lt;base&gt;/&lt;id&gt;_&lt;name&gt;/", or "&lt;base&gt;/&lt;id&gt;/" when the
        /// name is blank, or "&lt;base&gt;/default/" with no profile. For example, id 7 and name
        /// "Gear" give "base/7_Gear/". The trailing slash matters because TeachData appends a file
        /// name directly. Returns null when the base path is blank.
        /// </summary>
        public string InputPath
        {
            get
            {
                ProfileMatchingData data = Data;
                string name = "default";
                if (data != null)
                {
                    name = data.ProfileId.ToString();
                    if (!string.IsNullOrWhiteSpace(data.ProfileName))
                    {
                        name += "_";
                        name += data.ProfileName;
                    }
                }

                if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(MatchingTemplatesBasePath))
                {
                    return null;
                }

                return string.Format(@"{0}/{1}/", MatchingTemplatesBasePath, name);
            }
        }

        public void SwitchProfile(Engine.ProfilDataObj profil)
        {
            lock (_dataLock)
            {
                ProfileMatchingData data = null;
                if (profil != null)
                {
                    data = ProfileMatchingData.CreateFromProfile(profil);
                }

                SetData(data);
            }

            // Runs after the lock is released; InputPath reads through Data, which takes the lock
            // on its own.
            _inspectionManager.MatchWithForeknowledgeSubAlgorithm.InputTemplatePath = InputPath;

            RefreshTemplateDataState();
        }

        /// <summary>
        /// Returns false when there is no path or either template algorithm throws; in those cases
        /// the state is not refreshed, and the directory may already have been created.
        /// </summary>
        public bool TeachData()
        {
            string path = InputPath;
            Trace.WriteInfo("Teaching data, target directory: '{0}'", path);

            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            // Create component template
            _inspectionManager.CreateComponentTemplateAlgorithm.InputSavePath = path;

            // Create target template
            _inspectionManager.CreateTargetTemplateAlgorithm.InputSavePath = path;
            
            // The component template runs first; the target template below is sized from the
            // pin-detection result.
            try
            {
                _inspectionManager.CreateComponentTemplateAlgorithm.Execute();
            }
            catch (Exception e)
            {
                Trace.Write(e);
                return false;
            }

            // The casts truncate the box size, so a width of 40.8 becomes 40.
            _inspectionManager.CreateTargetTemplateAlgorithm.InputComponentHeight = (int)_inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB.Size.Height;
            _inspectionManager.CreateTargetTemplateAlgorithm.InputComponentWidth = (int)_inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB.Size.Width;
            // The reference point is the component box centre shifted by the overlay translation:
            // centre (100, 50) with translation (5, -3) gives (105, 47).
            OpenCvSharp.CvPoint2D32f templateReferencePoint = new OpenCvSharp.CvPoint2D32f((float)(_inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB.Center.X + _inspectionManager.VirtualOverlayAlgorithm.TranslationX), (float)(_inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB.Center.Y + _inspectionManager.VirtualOverlayAlgorithm.TranslationY));
            _inspectionManager.CreateTargetTemplateAlgorithm.InputPosition = templateReferencePoint;
            try
            {
                _inspectionManager.CreateTargetTemplateAlgorithm.Execute();
            }
            catch (Exception e)
            {
                Trace.Write(e);
                return false;
            }

            // Create Offset Paramter file
            var offsetParameters = new MatchingOffsetParameters()
            {
                TranslationX = _inspectionManager.VirtualOverlayAlgorithm.TranslationX,
                TranslationY = _inspectionManager.VirtualOverlayAlgorithm.TranslationY,
                RotationAngle = _inspectionManager.VirtualOverlayAlgorithm.RotationAngle,
                RotationCenterX = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB.Center.X,
                RotationCenterY = _inspectionManager.StatisticalPinDetectionAlgorithm.OutputComponentOBB.Center.Y
            };

            // Saving is outside the try blocks, so an exception here reaches the caller and the
            // state is not refreshed.
            offsetParameters.Save(path + MatchWithForeknowledgeSubAlgorithm.MatchingOffsetParametersFilename);

            RefreshTemplateDataState();
            return true;
        }
        /// <summary>
        /// Deletes the whole profile folder recursively. Failures are logged and return false, and
        /// the state is refreshed either way so listeners see whether data still exists.
        /// </summary>
        public bool DeleteData()
        {
            string path = InputPath;
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            bool result = false;

            try
            {
                System.IO.Directory.Delete(path, true);
                result = true;
            }
            catch (Exception e)
            {
                Trace.Write(e);
                result = false;
            }

            RefreshTemplateDataState();
            return result;
        }

        private void SetData(ProfileMatchingData data)
        {
            if (data == null)
            {
                _data = null;
            }

            _data = data;
        }

        public event EventHandler<TemplateDataStateChangedEventArgs> TemplateDataStateChanged;

        private void engine_StateChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Starts from the previous flags and rewrites them. DataReadyForUsage follows whether the
        /// folder passes the sub-algorithm's check. DataCanBeChanged is set in the listed states
        /// and cleared otherwise.
        /// </summary>
        public MatchingTemplateDataInformations RefreshTemplateDataState()
        {
            Engine.States state = _engine.State;
            MatchingTemplateDataInformations oldState = _templateDataState;
            bool teachingDataExists = CheckIfTeachingDataExists(InputPath);

            MatchingTemplateDataInformations newState = oldState.SetFlag(MatchingTemplateDataInformations.DataReadyForUsage, teachingDataExists);

            bool isReady = false;
            switch (state)
            {
                // While pins or targets are being detected, data may be changed but not taught.
                case Engine.States.DetectingPins:
                case Engine.States.FindingTargets:
                    newState = newState.SetFlag(MatchingTemplateDataInformations.DataCanBeChanged, true);
                    newState = newState.SetFlag(MatchingTemplateDataInformations.DataReadyForTeaching, false);
                    break;
                // Teaching is allowed only in the job-positioning sub-states; the dip and print
                // cases below follow the same pattern with their own sub-states.
                case Engine.States.Positioning:
                    newState = newState.SetFlag(MatchingTemplateDataInformations.DataCanBeChanged, true);

                    isReady = _engine.SubState == Engine.SubStates.RegardJobPosition
                              || _engine.SubState == Engine.SubStates.JobPositioning;

                    newState = newState.SetFlag(MatchingTemplateDataInformations.DataReadyForTeaching, isReady);
                    break;
                case Engine.States.DipPositioning:
                    newState = newState.SetFlag(MatchingTemplateDataInformations.DataCanBeChanged, true);

                    isReady = _engine.SubState == Engine.SubStates.RegardDipPosition
                              || _engine.SubState == Engine.SubStates.DipPositioning;

                    newState = newState.SetFlag(MatchingTemplateDataInformations.DataReadyForTeaching, isReady);
                    break;
                case Engine.States.PrintPositioning:
                    newState = newState.SetFlag(MatchingTemplateDataInformations.DataCanBeChanged, true);

                    isReady = _engine.SubState == Engine.SubStates.RegardPrintPosition
                              || _engine.SubState == Engine.SubStates.PrintPositioning;

                    newState = newState.SetFlag(MatchingTemplateDataInformations.DataReadyForTeaching, isReady);
                    break;
                // The teaching flag keeps whatever value the previous state held.
                default:
                    newState = newState.SetFlag(MatchingTemplateDataInformations.DataCanBeChanged, false);
                    break;
            }

            // Stored before raising so handlers reading TemplateDataState see the new value.
            _templateDataState = newState;
            RaiseTemplateDataStateChanged();

            return newState;
        }

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        private void RaiseTemplateDataStateChanged()
        {
            var handler = TemplateDataStateChanged;
            if (handler == null)
            {
                return;
            }

            var args = new TemplateDataStateChangedEventArgs(_templateDataState);
            handler(this, args);
        }

        private void UpdateTeachingDataExists()
        {
            TeachingDataExists = CheckIfTeachingDataExists(InputPath);
        }


        /// <summary>
        /// A blank path counts as no data and skips the sub-algorithm's check.
        /// </summary>
        private static bool CheckIfTeachingDataExists(string inputPath)
        {
            if (string.IsNullOrWhiteSpace(inputPath))
            {
                return false;
            }

            return MatchWithForeknowledgeSubAlgorithm.CheckInputPath(inputPath);
        }
        
        /// <summary>
        /// Carries a snapshot of the flags at the moment the event was raised.
        /// </summary>
        public class TemplateDataStateChangedEventArgs : EventArgs
        {
            public TemplateDataStateChangedEventArgs(MatchingTemplateDataInformations templateDataState)
            {
                TemplateDataState = templateDataState;
            }

            public MatchingTemplateDataInformations TemplateDataState { get; private set; }
        }
    }
}

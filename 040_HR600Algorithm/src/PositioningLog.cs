/*
 * Holds the results and settings of one positioning run as named entries in the inherited
 * Parameters collection, with typed properties over each entry and persistence to a CfgNode tree.
 * The constructor seeds every name with a default of the exact type its property later casts to.
 * Getters unbox those values, and most scalar setters pass changes through UpdateParameter. Save
 * writes plain values directly under their names and gives Position and CvBox2D entries their own
 * child nodes of numeric fields. Load reads the same layout back through LoadPosition, LoadCvBox
 * and LoadDouble, keeping the current values for anything it does not find.
 */
using System;
using System.Collections.Generic;
using DorviTro.Core.Parameters;
using DorviTro.Core.Utils;
using DorviTro.Core.Diagnostics;
using EvdeNo.MotionControl.Interfaces;
using EvdeNo.MotionControl;
using OpenCvSharp;

namespace HR600Algorithm
{
    /// <summary>
    /// Every property reads Parameters by name, so an entry must exist before its getter runs, and
    /// the constructor is what puts each one there.
    /// </summary>
    public class PositioningLog : ParameterCollection
    {       
        /// <summary>
        /// Each constant is both the Parameters key and the config node name used by Save and Load.
        /// Renaming one changes where the value is stored, and files saved earlier no longer supply
        /// that entry.
        /// </summary>
        public struct ParameterNames
        {            
            public const string PositioningType = "PositioningType";
            public const string TargetScale = "TargetScale";
            public const string ChipCarrierProfile = "ChipCarrierProfile";
            public const string ComponentBox = "ComponentBox";
            public const string ComponentBoxAfterRotation = "ComponentBoxAfterRotation";
            public const string FirstRotation = "FirstRotation";
            public const string PickerAboveComponentCenter = "PickerAboveComponentCenter";

            public const string MatchTemplateX = "MatchTemplateX";
            public const string MatchTemplateY = "MatchTemplateY";
            public const string MatchTemplateRotation = "MatchTemplateRotation";
            public const string MatchTemplateCorrelation = "MatchTemplateCorrelation";
            public const string TranslationX = "TranslationX";
            public const string TranslationY = "TranslationY";
            public const string Rotation = "Rotation";
            public const string AdjustmentPosition = "AdjustmentPosition";
            public const string Target = "Target";
            public const string PadRowAnalysisX = "PadRowAnalysisX";
            public const string PadRowAnalysisY = "PadRowAnalysisY";
            public const string PadRowAnalysisRotation = "PadRowAnalysisRotation";
            public const string TargetRoiLeft = "TargetRoiLeft";
            public const string TargetRoiTop = "TargetRoiTop";
            public const string TargetRoiWidth = "TargetRoiWidth";
            public const string TargetRoiHeight = "TargetRoiHeight";
            public const string BestBoardLight = "BestBoardLight";
            public const string BestComponentLight = "BestComponentLight";
            public const string InvertBoard = "InvertBoard";
            public const string InvertComponent = "InvertComponent";
        }

        /// <summary>
        /// Integer setters compare exactly and call UpdateParameter only on a change, so assigning
        /// the current value leaves the collection untouched.
        /// </summary>
        public int PositioningType
        {
            get { return (int)Parameters[ParameterNames.PositioningType]; }
            set
            {
                if (PositioningType != value)
                {
                    UpdateParameter(ParameterNames.PositioningType, value);
                }
            }
        }

        public double TargetScale
        {
            get { return (double)Parameters[ParameterNames.TargetScale]; }
            set
            {
                // Any difference larger than 1e-10 counts as a change. Setting 0.25 over a stored
                // 0.25 gives 0 and skips UpdateParameter, while 0.25 over 0.2 gives 0.05 and
                // updates.
                if (Math.Abs(TargetScale - value) > 1e-10)
                {
                    UpdateParameter(ParameterNames.TargetScale, value);
                }
            }
        }

        public string ChipCarrierProfile
        {
            get { return (string)Parameters[ParameterNames.ChipCarrierProfile]; }
            set
            {
                // Unlike the numeric properties, this setter has no equality check and calls
                // UpdateParameter on every assignment, including the same string.
                UpdateParameter(ParameterNames.ChipCarrierProfile, value);
            }
        }

        /// <summary>
        /// CvBox2D is a value type, so the getter hands out a copy. Edits to it take effect only
        /// when assigned back through this setter, which updates unconditionally.
        /// </summary>
        public CvBox2D ComponentBox
        {
            get { return (CvBox2D)Parameters[ParameterNames.ComponentBox]; }
            set
            {
                UpdateParameter(ParameterNames.ComponentBox, value);
            }
        }

        public CvBox2D ComponentBoxAfterRotation
        {
            get { return (CvBox2D)Parameters[ParameterNames.ComponentBoxAfterRotation]; }
            set
            {
                UpdateParameter(ParameterNames.ComponentBoxAfterRotation, value);
            }
        }

        public float FirstRotation
        {
            get { return (float)Parameters[ParameterNames.FirstRotation]; }
            set
            {
                // Math.Abs on two floats gives a float difference, which for ordinary angle sizes
                // is either 0 or far above 1e-10, so nearly any change triggers an update.
                if (Math.Abs(FirstRotation - value) > 1e-10)
                {
                    UpdateParameter(ParameterNames.FirstRotation, value);
                }
            }
        }

        public Position PickerAboveComponentCenter
        {
            get
            {
                Position pos = (Position)Parameters[ParameterNames.PickerAboveComponentCenter];
                // Returns a new Position built from the stored fields, so a caller editing the
                // result cannot alter the stored entry.
                return new Position(pos.X, pos.Y, pos.Z, pos.Phi, pos.ValidDirections);
            }
            // Copies each field into the Position already held in Parameters instead of storing
            // the caller's object, so later changes to value do not reach the stored entry.
            set
            {
                ((Position)Parameters[ParameterNames.PickerAboveComponentCenter]).X = value.X;
                ((Position)Parameters[ParameterNames.PickerAboveComponentCenter]).Y = value.Y;
                ((Position)Parameters[ParameterNames.PickerAboveComponentCenter]).Z = value.Z;
                ((Position)Parameters[ParameterNames.PickerAboveComponentCenter]).Phi = value.Phi;
                ((Position)Parameters[ParameterNames.PickerAboveComponentCenter]).ValidDirections = value.ValidDirections;
            }
        }

        public float MatchTemplateX
        {
            // The getter unboxes as float, so the stored entry must be a boxed float; the
            // constructor adds (float)0 for this reason.
            get { return (float)Parameters[ParameterNames.MatchTemplateX]; }
            set
            {
                if (Math.Abs(MatchTemplateX - value) > 1e-10)
                {
                    UpdateParameter(ParameterNames.MatchTemplateX, value);
                }
            }
        }

        public float MatchTemplateY
        {
            get { return (float)Parameters[ParameterNames.MatchTemplateY]; }
            set
            {
                if (Math.Abs(MatchTemplateY - value) > 1e-10)
                {
                    UpdateParameter(ParameterNames.MatchTemplateY, value);
                }
            }
        }

        public float MatchTemplateRotation
        {
            get { return (float)Parameters[ParameterNames.MatchTemplateRotation]; }
            set
            {
                if (Math.Abs(MatchTemplateRotation - value) > 1e-10)
                {
                    UpdateParameter(ParameterNames.MatchTemplateRotation, value);
                }
            }
        }

        public double MatchTemplateCorrelation
        {
            get { return (double)Parameters[ParameterNames.MatchTemplateCorrelation]; }
            set
            {
                if (Math.Abs(MatchTemplateCorrelation - value) > 1e-10)
                {
                    UpdateParameter(ParameterNames.MatchTemplateCorrelation, value);
                }
            }
        }

        public float TranslationX
        {
            get { return (float)Parameters[ParameterNames.TranslationX]; }
            set
            {
                if (Math.Abs(TranslationX - value) > 1e-10)
                {
                    UpdateParameter(ParameterNames.TranslationX, value);
                }
            }
        }

        public float TranslationY
        {
            get { return (float)Parameters[ParameterNames.TranslationY]; }
            set
            {
                if (Math.Abs(TranslationY - value) > 1e-10)
                {
                    UpdateParameter(ParameterNames.TranslationY, value);
                }
            }
        }

        /// <summary>
        /// Rotation is a double, so the 1e-10 tolerance does apply here: a change smaller than that
        /// is ignored and the stored value stays as it was.
        /// </summary>
        public double Rotation
        {
            get { return (double)Parameters[ParameterNames.Rotation]; }
            set
            {
                if (Math.Abs(Rotation - value) > 1e-10)
                {
                    UpdateParameter(ParameterNames.Rotation, value);
                }
            }
        }

        /// <summary>
        /// Typed as IPosition, but the getter builds a concrete Position copy, and the setter reads
        /// only the five members it copies from value.
        /// </summary>
        public IPosition AdjustmentPosition
        {
            get
            {
                Position pos = (Position)Parameters[ParameterNames.AdjustmentPosition];
                return new Position(pos.X, pos.Y, pos.Z, pos.Phi, pos.ValidDirections);
            }
            set
            {
                ((Position)Parameters[ParameterNames.AdjustmentPosition]).X = value.X;
                ((Position)Parameters[ParameterNames.AdjustmentPosition]).Y = value.Y;
                ((Position)Parameters[ParameterNames.AdjustmentPosition]).Z = value.Z;
                ((Position)Parameters[ParameterNames.AdjustmentPosition]).Phi = value.Phi;
                ((Position)Parameters[ParameterNames.AdjustmentPosition]).ValidDirections = value.ValidDirections;
            }
        }

        public IPosition Target
        {
            get
            {
                Position pos = (Position)Parameters[ParameterNames.Target];
                return new Position(pos.X, pos.Y, pos.Z, pos.Phi, pos.ValidDirections);
            }
            set
            {
                ((Position)Parameters[ParameterNames.Target]).X = value.X;
                ((Position)Parameters[ParameterNames.Target]).Y = value.Y;
                ((Position)Parameters[ParameterNames.Target]).Z = value.Z;
                ((Position)Parameters[ParameterNames.Target]).Phi = value.Phi;
                ((Position)Parameters[ParameterNames.Target]).ValidDirections = value.ValidDirections;
            }
        }


        public float PadRowAnalysisX
        {
            get { return (float)Parameters[ParameterNames.PadRowAnalysisX]; }
            set
            {
                if (Math.Abs(PadRowAnalysisX - value) > 1e-10)
                {
                    UpdateParameter(ParameterNames.PadRowAnalysisX, value);
                }
            }
        }

        public float PadRowAnalysisY
        {
            get { return (float)Parameters[ParameterNames.PadRowAnalysisY]; }
            set
            {
                if (Math.Abs(PadRowAnalysisY - value) > 1e-10)
                {
                    UpdateParameter(ParameterNames.PadRowAnalysisY, value);
                }
            }
        }

        public double PadRowAnalysisRotation
        {
            get { return (double)Parameters[ParameterNames.PadRowAnalysisRotation]; }
            set
            {
                if (Math.Abs(PadRowAnalysisRotation - value) > 1e-10)
                {
                    UpdateParameter(ParameterNames.PadRowAnalysisRotation, value);
                }
            }
        }

        /// <summary>
        /// The four ROI values are separate integer entries, each compared and updated on its own,
        /// so setting a whole rectangle may call UpdateParameter up to four times.
        /// </summary>
        public int TargetRoiLeft
        {
            get { return (int)Parameters[ParameterNames.TargetRoiLeft]; }
            set
            {
                if (TargetRoiLeft != value)
                {
                    UpdateParameter(ParameterNames.TargetRoiLeft, value);
                }
            }
        }

        public int TargetRoiTop
        {
            get { return (int)Parameters[ParameterNames.TargetRoiTop]; }
            set
            {
                if (TargetRoiTop != value)
                {
                    UpdateParameter(ParameterNames.TargetRoiTop, value);
                }
            }
        }

        public int TargetRoiWidth
        {
            get { return (int)Parameters[ParameterNames.TargetRoiWidth]; }
            set
            {
                if (TargetRoiWidth != value)
                {
                    UpdateParameter(ParameterNames.TargetRoiWidth, value);
                }
            }
        }

        public int TargetRoiHeight
        {
            get { return (int)Parameters[ParameterNames.TargetRoiHeight]; }
            set
            {
                if (TargetRoiHeight != value)
                {
                    UpdateParameter(ParameterNames.TargetRoiHeight, value);
                }
            }
        }

        public int BestBoardLight
        {
            get { return (int)Parameters[ParameterNames.BestBoardLight]; }
            set
            {
                if (BestBoardLight != value)
                {
                    UpdateParameter(ParameterNames.BestBoardLight, value);
                }
            }
        }

        public int BestComponentLight
        {
            get { return (int)Parameters[ParameterNames.BestComponentLight]; }
            set
            {
                if (BestComponentLight != value)
                {
                    UpdateParameter(ParameterNames.BestComponentLight, value);
                }
            }
        }

        /// <summary>
        /// Bool setters compare directly and skip UpdateParameter when the value is unchanged.
        /// </summary>
        public bool InvertBoard
        {
            get { return (bool)Parameters[ParameterNames.InvertBoard]; }
            set
            {
                if (InvertBoard != value)
                {
                    UpdateParameter(ParameterNames.InvertBoard, value);
                }
            }
        }

        public bool InvertComponent
        {
            get { return (bool)Parameters[ParameterNames.InvertComponent]; }
            set
            {
                if (InvertComponent != value)
                {
                    UpdateParameter(ParameterNames.InvertComponent, value);
                }
            }
        }

        /// <summary>
        /// Each default must be boxed as the exact type its property unboxes, for example (double)0
        /// for TargetScale, because unboxing a boxed int as double throws InvalidCastException. The
        /// same holds for any value Load later stores.
        /// </summary>
        public PositioningLog()
        {
            Parameters.Add(ParameterNames.PositioningType, 0);
            Parameters.Add(ParameterNames.TargetScale, (double)0);

            // "-" is the starting profile text until one is assigned.
            Parameters.Add(ParameterNames.ChipCarrierProfile, "-");

            // A zero-size box at the origin with angle 0 is the starting state, and also the
            // baseline LoadCvBox fills in.
            Parameters.Add(ParameterNames.ComponentBox, new CvBox2D(new CvPoint2D32f(0, 0), new CvSize2D32f(0, 0), 0));
            Parameters.Add(ParameterNames.ComponentBoxAfterRotation, new CvBox2D(new CvPoint2D32f(0, 0), new CvSize2D32f(0, 0), 0));
            Parameters.Add(ParameterNames.FirstRotation, (float)0);
            // All-zero Position entries are the starting state, matching the baseline LoadPosition
            // begins from.
            Parameters.Add(ParameterNames.PickerAboveComponentCenter, new Position(0, 0, 0, 0, 0));

            Parameters.Add(ParameterNames.MatchTemplateX, (float)0);
            Parameters.Add(ParameterNames.MatchTemplateY, (float)0);
            Parameters.Add(ParameterNames.MatchTemplateRotation, (float)0);
            Parameters.Add(ParameterNames.MatchTemplateCorrelation, (double)0);

            Parameters.Add(ParameterNames.TranslationX, (float)0);
            Parameters.Add(ParameterNames.TranslationY, (float)0);
            Parameters.Add(ParameterNames.Rotation, (double)0);
            Parameters.Add(ParameterNames.AdjustmentPosition, new Position(0, 0, 0, 0, 0));

            Parameters.Add(ParameterNames.Target, new Position(0, 0, 0, 0, 0));

            Parameters.Add(ParameterNames.PadRowAnalysisX, (float)0);
            Parameters.Add(ParameterNames.PadRowAnalysisY, (float)0);
            Parameters.Add(ParameterNames.PadRowAnalysisRotation, (double)0);
            Parameters.Add(ParameterNames.TargetRoiLeft, 0);
            Parameters.Add(ParameterNames.TargetRoiTop, 0);
            // The ROI starts as a 1280 by 1024 rectangle at the origin rather than zero size.
            Parameters.Add(ParameterNames.TargetRoiWidth, 1280);
            Parameters.Add(ParameterNames.TargetRoiHeight, 1024);

            // -1 is the starting value for both light entries, distinct from any zero a run may
            // record.
            Parameters.Add(ParameterNames.BestBoardLight, -1);
            Parameters.Add(ParameterNames.BestComponentLight, -1);
            Parameters.Add(ParameterNames.InvertBoard, false);
            Parameters.Add(ParameterNames.InvertComponent, false);
        }

        #region ICfgAware 成员

        /// <summary>
        /// Walks every entry and picks a layout by runtime type. Position and CvBox2D values get a
        /// child node named after the key holding their fields, and all other values are written
        /// directly under the key. A null node writes nothing.
        /// </summary>
        public override void Save(CfgNode node)
        {
            if (node != null)
            {
                foreach (KeyValuePair<string, object> pair in Parameters)
                {
                    // The as operator yields null for non-Position values, which sends them on to
                    // the later branches.
                    Position pos = pair.Value as Position;
                    if (pos != null)
                    {
                        CfgNode posNode = node.GetNode(pair.Key);
                        Position lpos = pos as Position;
                        SavePosition(posNode, lpos);
                        continue;
                    }
                    else if (pair.Value is CvBox2D)
                    {
                        CfgNode posNode = node.GetNode(pair.Key);
                        CvBox2D box = (CvBox2D)pair.Value;
                        SaveCvBox(posNode, box);
                        continue;
                    }

                    // Reached only by values that are neither Position nor CvBox2D, since both
                    // earlier branches continue.
                    node.SetValue(pair.Key, pair.Value);
                }
            }
        }
        /// <summary>
        /// 加载参数
        /// </summary>
        /// <param name="node"></param>
        public override void Load(CfgNode node)
        {
            // A null node loads nothing and leaves all current values in place.
            if (node != null)
            {
                string[] tmpIndexArry = new string[Parameters.Count];
                // Iterating a snapshot of the keys lets the loop replace values without
                // enumerating the collection it is changing.
                Parameters.Keys.CopyTo(tmpIndexArry, 0);

                // One try surrounds the whole loop, so an exception on any entry ends loading
                // there. Entries already read keep their new values, the rest keep what they had,
                // and the exception is only written to Trace.
                try
                {
                    foreach (string item in tmpIndexArry)
                    {
                        //加载参数
                        if (Parameters[item] is CvBox2D)
                        {
                            // FindNode is used so that a missing child leaves the current box
                            // unchanged; Save created the child with GetNode.
                            CfgNode itemNode = node.FindNode(item);
                            if (itemNode != null)
                            {
                                CvBox2D dVal = LoadCvBox(itemNode);
                                Parameters[item] = dVal;
                            }
                        }
                        else if (Parameters[item] is Position)
                        {
                            CfgNode posNode = node.FindNode(item);
                            if (posNode != null)
                            {
                                Position lpos = LoadPosition(posNode);
                                // Stores a fresh Position, so the entry's object is replaced here
                                // rather than updated in place as the property setters do.
                                Parameters[item] = lpos;
                            }
                        }
                        else
                        {
                            // Passes the current value as GetValue's fallback argument. The result
                            // goes back under the same key, where later getters unbox it as the
                            // type they expect.
                            Parameters[item] = node.GetValue(item, Parameters[item]);
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.Write(e);
                }
            }
        }

        /// <summary>
        /// Reads nodeName as a double, offering NaN as the fallback and treating a NaN result as
        /// absent. Returns true with val set when a real number was read, and otherwise false with
        /// val left at 0.
        /// </summary>
        private bool LoadDouble(CfgNode node, string nodeName, out double val)
        {
            val = 0;
            Dictionary<string, object> tmpNameDic = new Dictionary<string, object>();
            tmpNameDic.Add(nodeName, Double.NaN);
            tmpNameDic[nodeName] = node.GetValue(nodeName, tmpNameDic[nodeName]);
            // The result is unboxed as double, so whatever GetValue returns here must be a boxed
            // double.
            double? tmpVal = (double)tmpNameDic[nodeName];
            if (tmpVal.HasValue && !Double.IsNaN(tmpVal.Value))
            {
                val = tmpVal.Value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes centre, size and angle as five doubles under fixed names, the layout LoadCvBox
        /// reads back. The floats widen to double exactly.
        /// </summary>
        private void SaveCvBox(CfgNode node, CvBox2D box)
        {
            string name = "X";
            node.SetValue(name, (double)box.Center.X);

            name = "Y";
            node.SetValue(name, (double)box.Center.Y);

            name = "Width";
            node.SetValue(name, (double)box.Size.Width);

            name = "Height";
            node.SetValue(name, (double)box.Size.Height);

            name = "Angle";
            node.SetValue(name, (double)box.Angle);
        }

        /// <summary>
        /// Starts from an empty box and overwrites only the fields LoadDouble finds. A node holding
        /// just X and Y yields a box at that centre with zero width, height and angle. The doubles
        /// narrow back to float.
        /// </summary>
        private CvBox2D LoadCvBox(CfgNode node)
        {
            CvBox2D box = new CvBox2D(new CvPoint2D32f(0, 0), new CvSize2D32f(0, 0), 0);
            double val;

            if (LoadDouble(node, "X", out val))
            {
                box.Center.X = (float)val;
            }
            if (LoadDouble(node, "Y", out val))
            {
                box.Center.Y = (float)val;
            }
            if (LoadDouble(node, "Width", out val))
            {
                box.Size.Width = (float)val;
            }
            if (LoadDouble(node, "Height", out val))
            {
                box.Size.Height = (float)val;
            }
            if (LoadDouble(node, "Angle", out val))
            {
                box.Angle = (float)val;
            }

            return box;
        }

        /// <summary>
        /// Writes the five Position fields as ints under fixed names that LoadPosition reads back.
        /// </summary>
        private void SavePosition(CfgNode node, Position pos)
        {
            string name = "X";
            node.SetValue(name, (int)pos.X);

            name = "Y";
            node.SetValue(name, (int)pos.Y);

            name = "Z";
            node.SetValue(name, (int)pos.Z);

            name = "Phi";
            node.SetValue(name, (int)pos.Phi);

            name = "ValidDirections";
            node.SetValue(name, (int)pos.ValidDirections);
        }

        /// <summary>
        /// Reads each field through LoadDouble, so a stored int comes back as a double and is
        /// converted. Fields not found stay 0.
        /// </summary>
        private Position LoadPosition(CfgNode node)
        {
            Position pos = new Position(0, 0, 0, 0, 0);
            double val;

            if (LoadDouble(node, "X", out val))
            {
                // Convert.ToInt32 rounds to the nearest integer with ties to even, so a stored 2.5
                // gives 2 and 3.5 gives 4. Values beyond the int range throw OverflowException.
                pos.X = Convert.ToInt32(val);
            }
            if (LoadDouble(node, "Y", out val))
            {
                pos.Y = Convert.ToInt32(val);
            }
            if (LoadDouble(node, "Z", out val))
            {
                pos.Z = Convert.ToInt32(val);
            }
            if (LoadDouble(node, "Phi", out val))
            {
                pos.Phi = Convert.ToInt32(val);
            }
            if (LoadDouble(node, "ValidDirections", out val))
            {
                // Convert.ToByte accepts 0 to 255 after rounding. Anything outside that range
                // throws OverflowException, which Load's handler catches, ending the load at this
                // entry.
                pos.ValidDirections = Convert.ToByte(val);
            }

            return pos;
        }
        #endregion
    }
}

/*
 * Reads tuning values and feature switches for the rebar server from a text file named
 * FreeFormDebugIni.txt beside the calling assembly. When the file, the key or a parseable line is
 * missing, it falls back to DoubleUtils defaults or to a fixed on/off default. Numeric getters go
 * through LoadValue, which uses the first line whose lowercase text contains the key. Switches go
 * through isEnabled, which scans the matching lines in order. The file is read again on every
 * call, so edits take effect on the next call, and any I/O exception is swallowed and treated as a
 * missing file.
 */
namespace RebarMorphedServer
{
    using System;
    using System.IO;
    using System.Reflection;

    public class DebugModes
    {
        /// <summary>
        /// Degrees from the file become a cosine, so callers compare against a cosine; e.g. 30
        /// gives cos(π/6) ≈ 0.866. The default comes from DoubleUtils.Cos40Degree.
        /// </summary>
        public static double GetConvexFacesTolerance()
        {
            if (LoadValue("ConvexFacesTolerance", out double degrees))
            {
                return Math.Cos((degrees * Math.PI) / 180.0);
            }
            return DoubleUtils.Cos40Degree();
        }

        /// <summary>
        /// Same degree-to-cosine conversion and default as GetConvexFacesTolerance, under its own
        /// key.
        /// </summary>
        public static double GetCoplanarityTolerance()
        {
            if (LoadValue("CoplanarityTolerance", out double degrees))
            {
                return Math.Cos((degrees * Math.PI) / 180.0);
            }
            return DoubleUtils.Cos40Degree();
        }

        public static double GetExtendAngleTolerance()
        {
            if (LoadValue("ExtendAngleTol", out double value))
            {
                return value;
            }
            return DoubleUtils.GetExtendAngleLimit();
        }

        public static double GetHookPlaneNormalTolerance()
        {
            if (LoadValue("HookPlaneNormalTolerance", out double value))
            {
                return value;
            }
            return DoubleUtils.GetToleranceBetweenHookPlaneNormals();
        }

        /// <summary>
        /// The cast truncates toward zero, so 12.7 in the file gives 12 isolines.
        /// </summary>
        public static int GetIsolineNumber()
        {
            if (LoadValue("Isolines", out double value))
            {
                return (int) value;
            }
            return DoubleUtils.GetNumberOfIsolines();
        }

        public static double GetSameStartEndPointIsolineTolerance()
        {
            if (LoadValue("SameStartEndPointIsolineTolerance", out double value))
            {
                return value;
            }
            return DoubleUtils.GetSameStartEndPointIsolineTolerance();
        }

        public static double GetSamplePointsTolerance()
        {
            if (LoadValue("SamplePointsTolerance", out double value))
            {
                return value;
            }
            return DoubleUtils.GetSamplePointsTolerance();
        }

        public static double GetToleranceBetweenTangentFaces()
        {
            if (LoadValue("TangentFacesAngle", out double value))
            {
                return value;
            }
            return DoubleUtils.GetToleranceBetweenTangentFaces();
        }

        /// <summary>
        /// Returns false as soon as a line containing the key (ignoring case) also contains the
        /// character 0 anywhere. With onlyIfIsFoundInFile set, a matching line that contains 1
        /// returns true; otherwise the scan goes on. When the file is missing, no line decides or
        /// reading throws, the result is the opposite of onlyIfIsFoundInFile. Such switches are
        /// therefore on by default when it is false and off when it is true.
        /// </summary>
        public static bool isEnabled(string key, bool onlyIfIsFoundInFile = false)
        {
            try
            {
                if (!File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), "FreeFormDebugIni.txt")))
                {
                    return !onlyIfIsFoundInFile;
                }
                string[] lines = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), "FreeFormDebugIni.txt"));
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].ToLower().Contains(key.ToLower()))
                    {
                        if (lines[i].ToLower().Contains("0"))
                        {
                            return false;
                        }
                        if (onlyIfIsFoundInFile && lines[i].ToLower().Contains("1"))
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }
            return !onlyIfIsFoundInFile;
        }

        public static bool isOffsetEnabled()
        {
            return isEnabled("OffsetIntersection", false);
        }

        public static bool isSolidIntersectionEnabled()
        {
            return isEnabled("SolidIntersection", false);
        }

        public static bool isTrimExtendEnabled()
        {
            return isEnabled("TrimExtend", false);
        }

        public static bool isTriangulationEnabled()
        {
            return isEnabled("Triangulation", false);
        }

        /// <summary>
        /// Matching is by case-insensitive substring, and the first matching line wins. The number
        /// is read after skipping as many characters from the line start as the key has, so
        /// "Isolines 12" yields 12. True is returned as soon as a line matches, with value left as
        /// TryParse set it.
        /// </summary>
        public static bool LoadValue(string key, out double value)
        {
            value = 0.0;
            try
            {
                string path = Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), "FreeFormDebugIni.txt");
                if (!File.Exists(path))
                {
                    return false;
                }
                foreach (string line in File.ReadAllLines(path))
                {
                    if (line.ToLower().Contains(key.ToLower()))
                    {
                        double.TryParse(line.Substring(key.Length).Trim(), out value);
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        public static bool MultithreadedMorphedServer()
        {
            // Off unless the file has a line with this key and a 1, because onlyIfIsFoundInFile is
            // true; ShouldCloseLoops below works the same way.
            return isEnabled("MultithreadedMorphedServer", true);
        }

        public static bool shouldCloseLoops()
        {
            return isEnabled("ShouldCloseLoops", true);
        }

        public static bool showRebars()
        {
            return isEnabled("showRebars", false);
        }

        public static bool TesselateSamplePoints()
        {
            return isEnabled("TesselateSamplePoints", false);
        }
    }
}

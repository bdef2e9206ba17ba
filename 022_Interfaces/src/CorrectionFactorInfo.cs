/*
 * Holds one correction factor per probe, keyed by DeviceProbeNames, along with a step and a
 * minimum and maximum value. CorrectionFactorInfo wraps a dictionary of ProbeCorrectionFactor
 * entries. AddProbe fills it, and HasProbe, GetProbe and ProbeNames read it. Both classes compare
 * factors after rounding each to one decimal with ToString("0.0").
 */
using System;
using System.Collections.Generic;

namespace Interfaces
{
    public sealed class ProbeCorrectionFactor
    {
        readonly DeviceProbeNames m_probeName;
        Single m_value;

        public ProbeCorrectionFactor(DeviceProbeNames probeName, Single value)
        {
            m_probeName = probeName;
            m_value = value;
        }

        public DeviceProbeNames Name
        {
            get { return m_probeName; }
        }

        public Single Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        /// <summary>
        /// Two factors are equal when the probe names match and both values format to the same
        /// one-decimal string. For example, 1.04 and 1.01 both give 1.0 and are equal, while 1.04
        /// and 1.06 give 1.0 and 1.1 and are not.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            ProbeCorrectionFactor lhs = this;
            ProbeCorrectionFactor rhs = obj as ProbeCorrectionFactor;
            return lhs.m_probeName.Equals(rhs.m_probeName) && 
                   lhs.m_value.ToString("0.0").Equals(rhs.m_value.ToString("0.0"));
        }

        /// <summary>
        /// This hashes the same rounded string that Equals compares, so factors that compare equal
        /// hash equal. Value has a setter, so the hash of an entry changes when its value does.
        /// </summary>
        public override int GetHashCode()
        {
            return m_probeName.GetHashCode() ^ m_value.ToString("0.0").GetHashCode();
        }
    }

    public sealed class CorrectionFactorInfo
    {
        readonly Dictionary<DeviceProbeNames, ProbeCorrectionFactor> m_probes;
        Single m_probeCorrectionFactorValueStep;
        Single m_minProbeCorrectionFactorValue;
        Single m_maxProbeCorrectionFactorValue;

        public CorrectionFactorInfo()
        {
            m_probes = new Dictionary<DeviceProbeNames, ProbeCorrectionFactor> ();
        }

        public Single ProbeCorrectionFactorValueStep
        {
            get { return m_probeCorrectionFactorValueStep; }
            set { m_probeCorrectionFactorValueStep = value; }
        }

        public Single MinProbeCorrectionFactorValue
        {
            get { return m_minProbeCorrectionFactorValue; }
            set { m_minProbeCorrectionFactorValue = value; }
        }

        public Single MaxProbeCorrectionFactorValue
        {
            get { return m_maxProbeCorrectionFactorValue; }
            set { m_maxProbeCorrectionFactorValue = value; }
        }

        /// <summary>
        /// Each call returns a new copy of the keys, so changing the list does not touch the stored
        /// probes.
        /// </summary>
        public IList<DeviceProbeNames> ProbeNames
        {
            get 
            {
                return new List<DeviceProbeNames> (m_probes.Keys);
            }
        }

        /// <summary>
        /// A duplicate name throws ArgumentOutOfRangeException before Dictionary.Add is reached, so
        /// an existing entry is never replaced.
        /// </summary>
        public void AddProbe(DeviceProbeNames probeName, Single value)
        {
            if (HasProbe(probeName))
            {
                throw new ArgumentOutOfRangeException ("probeName", "probe alredy added");
            }
            m_probes.Add(probeName, new ProbeCorrectionFactor(probeName, value));
        }

        public bool HasProbe(DeviceProbeNames probeName)
        {
            return m_probes.ContainsKey(probeName);
        }

        /// <summary>
        /// An unknown name throws ArgumentOutOfRangeException. The entry returned is the stored
        /// object, so setting its Value changes this set.
        /// </summary>
        public ProbeCorrectionFactor GetProbe(DeviceProbeNames probeName)
        {
            if (!HasProbe(probeName))
            {
                throw new ArgumentOutOfRangeException ("probeName", "Unknown probe: " + probeName);
            }
            return m_probes[probeName];
        }

        /// <summary>
        /// Only the probe entries are compared, and step, minimum and maximum take no part. Because
        /// the counts are equal and every key here is found in the other set, both sets hold the
        /// same keys.
        /// </summary>
        public override bool Equals (Object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            CorrectionFactorInfo lhs = this;
            CorrectionFactorInfo rhs = obj as CorrectionFactorInfo;
            if (lhs.m_probes.Count != rhs.m_probes.Count)
            {
                return false;
            }

            foreach (var item in lhs.m_probes)
            {
                if (!rhs.HasProbe(item.Key))
                {
                    return false;
                }

                if (!rhs.m_probes[item.Key].Equals(item.Value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// XOR does not depend on order, so the dictionary's enumeration order does not change the
        /// result. An empty set hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            foreach (var item in m_probes)
            {
                hash = hash ^ item.Key.GetHashCode() ^ item.Value.GetHashCode();
            }
            return hash;
        }
    }
}

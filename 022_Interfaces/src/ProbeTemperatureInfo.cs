/*
 * Holds one temperature per probe, keyed by DeviceProbeNames. ProbeTemperatureInfo wraps a
 * dictionary of ProbeTemperature entries, filled through AddProbe and read through HasProbe,
 * GetProbe and ProbeNames. Both classes compare temperatures after rounding each to one decimal
 * with ToString("0.0"), so readings that differ only below that precision compare equal.
 */
using System;
using System.Collections.Generic;

namespace Interfaces
{
    public sealed class ProbeTemperature
    {
        readonly DeviceProbeNames m_name;
        Single m_value;

        public ProbeTemperature(DeviceProbeNames name, Single value)
        {
            m_name = name;
            m_value = value;
        }

        public DeviceProbeNames Name
        {
            get { return m_name; }
        }

        public Single Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        /// <summary>
        /// Two readings are equal when the names match and both values format to the same
        /// one-decimal string. For example, 20.04 and 20.01 both give 20.0 and are equal, while
        /// 20.04 and 20.06 give 20.0 and 20.1 and are not.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            ProbeTemperature lhs = this;
            ProbeTemperature rhs = obj as ProbeTemperature;
            return (lhs.m_name.Equals(rhs.m_name) && lhs.m_value.ToString("0.0").Equals(rhs.m_value.ToString("0.0")));
        }

        /// <summary>
        /// This hashes the rounded string that Equals compares, so equal readings hash equal. The
        /// hash changes when Value is set.
        /// </summary>
        public override int GetHashCode()
        {
            return m_name.GetHashCode() ^ m_value.ToString("0.0").GetHashCode();
        }
    }

    public sealed class ProbeTemperatureInfo
    {
        readonly Dictionary<DeviceProbeNames, ProbeTemperature> m_probes;

        public ProbeTemperatureInfo()
        {
            m_probes = new Dictionary<DeviceProbeNames, ProbeTemperature>();
        }

        /// <summary>
        /// Each call returns a new list, so changing it does not alter the stored probes.
        /// </summary>
        public IList<DeviceProbeNames> ProbeNames
        {
            get 
            {
                return new List<DeviceProbeNames>(m_probes.Keys);
            }
        }
        /// <summary>
        /// A duplicate name throws ArgumentOutOfRangeException, so an existing reading is never
        /// overwritten here.
        /// </summary>
        public void AddProbe(DeviceProbeNames probeName, Single value)
        {
            if (HasProbe(probeName))
            {
                throw new ArgumentOutOfRangeException("probeName", "already added");
            }
            m_probes.Add(probeName, new ProbeTemperature(probeName, value));
        }

        public bool HasProbe(DeviceProbeNames probeName)
        {
            return m_probes.ContainsKey(probeName);
        }

        /// <summary>
        /// An unknown name throws ArgumentOutOfRangeException. The object returned is the stored
        /// one, so setting its Value changes this set.
        /// </summary>
        public ProbeTemperature GetProbe(DeviceProbeNames probeName)
        {
            if (!HasProbe(probeName))
            {
                throw new ArgumentOutOfRangeException("probeName", "Unknown probe name: " + probeName);
            }
            return m_probes[probeName];
        }
        
        /// <summary>
        /// When the counts are equal and every key here is present in the other set, both sets hold
        /// the same probes. Each pair of readings is then compared at one-decimal precision.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            ProbeTemperatureInfo lhs = this;
            ProbeTemperatureInfo rhs = obj as ProbeTemperatureInfo;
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
        /// XOR does not depend on order, so the enumeration order does not change the result. An
        /// empty set hashes to 0.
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

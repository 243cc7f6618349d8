// Stand-in of the NAT router that Mono.Nat talks to: a plain stand-in, own code written from the
// callers in src/ (MonoTorrentManager.cs). Discovery finds one router object kept in the process;
// nothing is sent on the network.
using System;
using System.Collections.Generic;

namespace Mono.Nat
{
    /// <summary>
    /// A NAT device that forwards public ports to this machine
    /// </summary>
    public interface INatDevice
    {
        /// <summary>
        /// Adds the mapping; throws MappingException when the protocol and public port are taken
        /// </summary>
        void CreatePortMap(Mapping mapping);

        /// <summary>
        /// The mapping of the protocol and public port; throws MappingException when there is none
        /// </summary>
        Mapping GetSpecificMapping(Protocol protocol, int publicPort);
    }

    /// <summary>
    /// The router: keeps its port mappings for the life of the process
    /// </summary>
    internal class NatRouter : INatDevice
    {
        readonly List<Mapping> m_mappings = new List<Mapping>();

        public void CreatePortMap(Mapping mapping)
        {
            if (mapping == null)
            {
                throw new ArgumentNullException("mapping");
            }
            lock (m_mappings)
            {
                if (Find(mapping.Protocol, mapping.PublicPort) != null)
                {
                    throw new MappingException(string.Format("{0} port {1} is already mapped", mapping.Protocol, mapping.PublicPort));
                }
                m_mappings.Add(mapping);
            }
        }

        public Mapping GetSpecificMapping(Protocol protocol, int publicPort)
        {
            lock (m_mappings)
            {
                Mapping mapping = Find(protocol, publicPort);
                if (mapping == null)
                {
                    throw new MappingException(string.Format("{0} port {1} is not mapped", protocol, publicPort));
                }
                return mapping;
            }
        }

        Mapping Find(Protocol protocol, int publicPort)
        {
            foreach (Mapping mapping in m_mappings)
            {
                if (mapping.Protocol == protocol && mapping.PublicPort == publicPort)
                {
                    return mapping;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The router's answer to a port mapping request that it refuses
    /// </summary>
    public class MappingException : Exception
    {
        public MappingException(string message)
            : base(message)
        {
        }
    }
}

/*
 * Gives each member its own bit, from 0x0001 to 0x0800, so the twelve members can be combined with
 * | into a single ushort mask.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    internal enum NetConfigEnum 
        : ushort
    {
        NET_CONF_MASK_IP = 0x0001,
        NET_CONF_MASK_SUB = 0x0002,
        NET_CONF_MASK_GATEWAY = 0x0004,
        NET_CONF_MASK_DHCP = 0x0008,
        NET_CONF_MASK_DNS1 = 0x0010,
        NET_CONF_MASK_DNS2 = 0x0020,
        NET_CONF_MASK_DNS3 = 0x0040,
        NET_CONF_MASK_CIP = 0x0080,
        NET_CONF_MASK_HOST = 0x0100,
        NET_CONF_MASK_PORT = 0x0200,
        NET_CONF_MASK_TIMEOUT = 0x0400,
        /// <summary>
        /// This is the highest bit in use, and bits 0x1000 and above are free. For example, IP |
        /// DHCP = 0x0001 | 0x0008 = 0x0009.
        /// </summary>
        NET_CONF_MASK_MAC = 0x0800
    }
}

/*
 * Lists ushort codes 0x0800 to 0x0803, formed as the UART base plus offsets 0 to 3.
 */
using System;

namespace DorlaTia.BlackfinCore
{
    [Flags]
    public enum Flash_Uart 
        : ushort
    {
        UART = 0x0800,
        UART0_SPEED = UART + 0,
        UART1_SPEED = UART + 1,
        UART_FORMATFLAG = UART + 2,
        UART1_EXTENSION = UART + 3
    }
}

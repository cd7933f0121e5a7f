/*
 * Carries one value of any type as event arguments in a public field.
 */
using System;
using DorbeFen;

namespace DorlaTia.BlackfinCore
{
    internal class BlackfinEventArgs<T> : EventArgs
    {
        public T m_Data;

        public BlackfinEventArgs(T data)
        {
            m_Data = data;
        }
    }

}

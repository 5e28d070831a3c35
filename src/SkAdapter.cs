/*
 * Abstract contract for adapters: open and close a serial port by name, set a control parameter,
 * execute an SkCommunicationType command, and wait for a byte count within a timeout.
 */
using System;
using System.IO.Ports;

namespace GenericHid
{
    // adapter base class ///////////////////////////////////////////////////////////
    internal abstract class SkAdapter
    {
        public abstract void OpenComPort(String portName);
        public abstract void CloseComPort();
        public abstract Boolean CmdSetControlParameter(Byte parameterIndex, Byte parameterValue);
        public abstract Boolean AdapterExecute(SkCommunicationType cmdType, Boolean isWaitEvent);
        public abstract Boolean WaitForBytes(int numberOfBytes, int timeoutInMs);
    }
}

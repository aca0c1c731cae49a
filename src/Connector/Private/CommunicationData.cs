using System;

namespace Connector.Private
{
    /// <summary>
    /// Communication data with AirHeads. This is based on document entitled Test Command Protocol Specification.
    /// </summary>
    public class CommunicationData
    {
        private byte[] data;

        /// <summary>
        /// Received command.The members are Response code, command, any error etc. 
        /// </summary>
        public uint Command { get; set; }

        /// <summary>
        /// Command ID.Currently undefined, always sending 0.
        /// </summary>
        public uint Id { get; set; }

        /// <summary>
        /// Timestamp.Currently unused, always sending 0. Paging mode(command line for system) is active, the data counter for paging.
        /// </summary>
        public uint Time { get; set; }

        /// <summary>
        /// Data for Argument1 
        /// </summary>
        public uint Arg1 { get; set; }

        /// <summary>
        /// Data for Argument2  
        /// </summary>
        public uint Arg2 { get; set; }

        /// <summary>
        /// Data for Argument3  
        /// </summary>
        public uint Arg3 { get; set; }

        /// <summary>
        /// Data for Argument4  
        /// </summary>
        public uint Arg4 { get; set; }

        /// <summary>
        /// Data to continue the case where the argument 4 byte is not enough.
        /// </summary>
        public byte[] Data
        {
            get { return this.data; }

            // The setter stores a copy, so later changes to the caller's array do not alter data
            // that is sent or has been received.
            set
            {
                if (value != null)
                {
                    this.data = new byte[value.Length];
                    value.CopyTo(Data, 0);
                }
                else
                {
                    this.data = null;
                }
            }
        }

        /// <summary>
        /// default constructor
        /// </summary>
        public CommunicationData()
        {
            // Id and Time stay 0 for a new request; Send replaces Time with the current clock on
            // the wire anyway.
            Command = 0;
            Id = 0;
            Time = 0;
            Arg1 = 0;
            Arg2 = 0;
            Arg3 = 0;
            Arg4 = 0;
            data = null;
        }
    }
}

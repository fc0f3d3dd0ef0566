/*
 * Returns one start time along with the shared status fields.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;

namespace Gardavan.Business.DataContracts
{
    public class LastUploadStartTimeResponse : Response
    {
        public DateTime StartDateTime;
    }
}

/*
 * Wraps a native project handle for adav2.dll: each member passes Instance, the handle given to
 * the constructor, to one native function. SetDestDisc, SetWriteSpeed and the WriteMode setter
 * hand the native result code to ADAVException.ThrowOnError. The WriteMode getter casts the
 * returned number straight to WriteModes.
 */
using Peru;
using System;
using System.Runtime.InteropServices;
using Adav2.Interop.Types;

namespace Adav2.Interop
{
    /// <summary>
    /// What a DiscWriter or DiscEraser works on: the target disc, speed and write mode.
    /// </summary>
    public class ProjectBase : BaseObject
    {
        #region Native functions

        [DllImport("adav2.dll", EntryPoint = "ADAV_Project_SetDestDisc", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_Project_SetDestDisc(IntPtr project, IntPtr disc);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Project_SetWriteSpeed", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_Project_SetWriteSpeed(IntPtr project, double speed, int speedUnits);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Project_GetWriteMode", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_Project_GetWriteMode(IntPtr project);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Project_SetWriteMode", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_Project_SetWriteMode(IntPtr project, int writeMode);

        #endregion

        /// <summary>
        /// A zero handle (the library could not create the project) throws.
        /// </summary>
        protected ProjectBase(IntPtr projectHandle) : base(projectHandle)
        {
            // The base constructor has already received the handle when this check runs, since
            // base(projectHandle) executes first.
            if (projectHandle == IntPtr.Zero)
            {
                throw new ADAVException();
            }
        }

        public IntPtr ADAVProjectObject
        {
            get { return Instance; }
        }

        public void SetDestDisc(Disc disc)
        {
            // The disc's own native handle is what the library links to this project.
            ADAVException.ThrowOnError(ADAV_Project_SetDestDisc(Instance, disc.Instance));
        }

        public void SetWriteSpeed(double speed, DriveSpeedUnits speedUnits)
        {
            // The enum is passed as its number, so speed 48 with DriveSpeedUnits.X sends 48 and 0.
            ADAVException.ThrowOnError(ADAV_Project_SetWriteSpeed(Instance, speed, (int)speedUnits));
        }

        public WriteModes WriteMode
        {
            // There is no range check, so a number outside WriteModes comes back as an undefined
            // enum value rather than an error.
            get { return (WriteModes)ADAV_Project_GetWriteMode(Instance); }
            set { ADAVException.ThrowOnError(ADAV_Project_SetWriteMode(Instance, (int)value)); }
        }
    }
}

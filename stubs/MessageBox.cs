// Stands in for System.Windows.Forms.MessageBox (WinForms is Windows-only): shows the message through SDL's
// message box (the SDL2 library MonoGame DesktopGL ships), or writes it to standard error if that fails.

using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace System.Windows.Forms
{
    public enum MessageBoxButtons
    {
        OK = 0
    }

    public enum MessageBoxIcon
    {
        None = 0,
        Error = 16
    }

    public enum DialogResult
    {
        None = 0,
        OK = 1
    }

    public static class MessageBox
    {
        private const uint SDL_MESSAGEBOX_ERROR = 0x10;

        [DllImport("SDL2", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SDL_ShowSimpleMessageBox(uint flags,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string title,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string message, IntPtr window);

        static MessageBox()
        {
            // "SDL2" is found under the file names MonoGame's package gives it.
            NativeLibrary.SetDllImportResolver(typeof(MessageBox).Assembly, ResolveSdl);
        }

        private static IntPtr ResolveSdl(string name, Assembly assembly, DllImportSearchPath? searchPath)
        {
            if (name != "SDL2")
            {
                return IntPtr.Zero;
            }

            // MonoGame's package puts it in runtimes/<rid>/native/ beside the program; else look it up by name.
            string Arch = RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();
            string File = OperatingSystem.IsLinux() ? "libSDL2-2.0.so.0"
                : OperatingSystem.IsMacOS() ? "libSDL2-2.0.0.dylib" : "SDL2.dll";
            string Rid = OperatingSystem.IsLinux() ? "linux-" + Arch : OperatingSystem.IsMacOS() ? "osx" : "win-" + Arch;
            IntPtr Handle;
            if (!NativeLibrary.TryLoad(IO.Path.Combine(AppContext.BaseDirectory, "runtimes", Rid, "native", File), out Handle))
            {
                NativeLibrary.TryLoad(File, assembly, searchPath, out Handle);
            }
            return Handle;
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            uint Flags = icon == MessageBoxIcon.Error ? SDL_MESSAGEBOX_ERROR : 0;
            int Result = -1;

            try
            {
                Result = SDL_ShowSimpleMessageBox(Flags, caption, text, IntPtr.Zero);
            }
            catch (Exception)
            {
            }

            if (Result != 0)
            {
                Console.Error.WriteLine(caption + ": " + text);
            }

            return DialogResult.OK;
        }
    }
}

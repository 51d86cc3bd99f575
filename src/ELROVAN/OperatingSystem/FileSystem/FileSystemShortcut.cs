/*
 * Holds one desktop entry from the desktop scan: where it was found, its display name, target
 * path, arguments, working directory, resolved target name, and its icon both as raw bytes and as
 * base64 text.
 */
using System;

namespace ELROVAN.OperatingSystem.FileSystem
{
   public class FileSystemShortcut
    {
       /// <summary>
       /// The string fields start as "", so unset properties read as empty rather than null.
       /// IconBytes defaults to null and IsAllUsers to false.
       /// </summary>
       private String _locationField = "";
       public Boolean IsAllUsers { get; set; }
       public String Location { get { return _locationField; } set { _locationField = value; } }

       private String _shortcutNameField = "";
       public String ShortcutName { get { return _shortcutNameField; } set { _shortcutNameField = value; } }

       public byte[] IconBytes { get; set; }

       private String _iconField = "";
       public String Icon { get { return _iconField; } set { _iconField = value; } }

       private String _executablePathField = "";
       public String ExecutablePath { get { return _executablePathField; } set { _executablePathField = value; } }

       private String _argumentsField = "";
       public String Arguments { get { return _argumentsField; } set { _argumentsField = value; } }


       private String _workingDirectoryField = "";
       public String WorkingDirectory { get { return _workingDirectoryField; } set { _workingDirectoryField = value; } }

       private String _resolvedExecutableField = "";
       public String ResolvedExecutable { get { return _resolvedExecutableField; } set { _resolvedExecutableField = value; } }

       public override string ToString()
       {
           // Produces, for example, "Shortcut: Notes links to C:\Users\Public\Desktop\Notes.lnk".
           return String.Format("Shortcut: {0} links to {1}", this.ShortcutName, this.ExecutablePath);
       }

    }
}

using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.Services;
using System.Xml.Serialization;
using LiveViewViewer.DataClasses;

namespace LiveViewViewer {
  /// <summary>
  /// ASMX service for web viewer client to call.
  /// </summary>
  [WebService(Namespace = "http://tempuri.org/")]
  [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
  [ToolboxItem(false)]
  [System.Web.Script.Services.ScriptService]
  public class LiveViewData : System.Web.Services.WebService {

    #region Views Web Methods

    /// <summary>
    /// Delete all of the views for the given template. This is called when deleting a template from the front end
    /// as well as the scenarios self-heal.
    /// </summary>
    /// <param name="templateName">Name of the template to delete all views for</param>
    [WebMethod]
    public void DeleteViewsForTemplate(string templateName) {
      // Views live in Tables/Views beside this service, one XML file per view.
      DirectoryInfo viewsDirectoryInfo = new DirectoryInfo(Path.Combine(Path.Combine(Server.MapPath("."), "Tables"), "Views"));
      FileInfo[] viewFileInfos = viewsDirectoryInfo.GetFiles("*.xml");

      foreach (FileInfo viewFileInfo in viewFileInfos) {
        ViewInfo viewInfo;
        XmlSerializer serializer = new XmlSerializer(typeof(ViewInfo));
        // Malformed XML makes Deserialize throw, which ends the loop with earlier deletions
        // already done.
        using (FileStream fs = new FileStream(viewFileInfo.FullName, FileMode.Open)) {
          viewInfo = serializer.Deserialize(fs) as ViewInfo;
        }
        // Exact, case-sensitive match on the stored template file name.
        if ((viewInfo != null) && (viewInfo.TemplateFileName == templateName)) {
          // The stream is closed by now, so the file is not held open when deleted.
          File.Delete(viewFileInfo.FullName);
        }
      }
    }

    #endregion

    #region Template Web Methods

    /// <summary>
    /// Deletes the file with the given name, including extension.
    /// </summary>
    /// <param name="fileName">File name to delete.</param>
    [WebMethod]
    public void DeleteTemplateFileFromServer(string fileName) {
      // Not a valid filename, just return
      if (!IsFileNameWithExtensionValid(fileName)) {
        // Invalid names are ignored without reporting anything to the caller.
        return;
      }
      DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(Path.Combine(Server.MapPath("."), "Tables"), "Templates"));
      string path = Path.Combine(directoryInfo.ToString(), fileName);
      // A missing file is not an error.
      if (File.Exists(path)) {
        File.Delete(path);
      }
    }

    /// <summary>
    /// Gets a list of template names in the Templates directory
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "This is a service method that needs to return a list of strings")]
    [WebMethod]
    public List<string> GetTemplateFileNames() {
      DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(Path.Combine(Server.MapPath("."), "Tables"), "Templates"));
      // Returns bare file names with their extension, not full paths.
      return directoryInfo.GetFiles("*.xlsx").Select(fileInfo => fileInfo.Name).ToList();
    }

    /// <summary>
    /// Lock the template editor to userName argument
    /// </summary>
    /// <param name="userName">The name of the user we are locking the template editor to</param>
    [WebMethod]
    public void LockTemplateEditor(string userName) {
      // Creates or overwrites the lock file, so a later call replaces the recorded user.
      using (StreamWriter sr = new StreamWriter(Path.Combine(Server.MapPath("."), "TemplateEditor.lock"))) {
        sr.WriteLine(userName);
      }
    }

    /// <summary>
    /// Remove the template editor lock
    /// </summary>
    [WebMethod]
    public void RemoveTemplateEditorLock() {
      string lockFile = Path.Combine(Server.MapPath("."), "TemplateEditor.lock");

      // Removing a lock that does not exist does nothing.
      if (File.Exists(lockFile)) {
        File.Delete(lockFile);
      }
    }

    /// <summary>
    /// Get the current user who has locked the template editor
    /// </summary>
    /// <returns>Empty string if nobody has the lock, otherwise the user who does</returns>
    [WebMethod]
    public string TemplateEditorLockedBy() {
      string lockFile = Path.Combine(Server.MapPath("."), "TemplateEditor.lock");

      if (File.Exists(lockFile)) {
        using (StreamReader sr = new StreamReader(lockFile)) {
          // Only the first line is returned; an empty lock file gives null, not "".
          return sr.ReadLine();
        }
      }

      return "";
    }

    /// <summary>
    /// Updates all views using oldTemplateName to use newTemplateName instead. If the view doesn't have a matching 
    /// oldTemplateName, it is not updated.
    /// </summary>
    /// <param name="oldTemplateName">The old template name to change</param>
    /// <param name="newTemplateName">The new template name to use</param>
    [WebMethod]
    public void UpdateTemplateNameInViews(string oldTemplateName, string newTemplateName) {
      // The new name may hold no dot, so it cannot carry an extension; an empty string passes, and
      // null throws from Regex.IsMatch.
      if (!IsFileNameValid(newTemplateName)) {
        return;
      }

      DirectoryInfo viewsDirectoryInfo = new DirectoryInfo(Path.Combine(Path.Combine(Server.MapPath("."), "Tables"), "Views"));
      FileInfo[] viewFileInfos = viewsDirectoryInfo.GetFiles("*.xml");

      foreach (FileInfo viewFileInfo in viewFileInfos) {
        ViewInfo viewInfo;
        XmlSerializer serializer = new XmlSerializer(typeof(ViewInfo));
        using (FileStream fs = new FileStream(viewFileInfo.FullName, FileMode.Open)) {
          viewInfo = serializer.Deserialize(fs) as ViewInfo;
        }
        if ((viewInfo != null) && (viewInfo.TemplateFileName == oldTemplateName)) {
          viewInfo.TemplateFileName = newTemplateName;
          // Truncate empties the file first, so a shorter document leaves no bytes from the old
          // one behind.
          using (FileStream fs = new FileStream(viewFileInfo.FullName, FileMode.Truncate)) {
            serializer.Serialize(fs, viewInfo);
          }
        }
      }
    }
    #endregion

    #region Helper methods
    /// <summary>
    /// This validates ONLY names.
    /// </summary>
    private static bool IsFileNameValid(string fileName) {
      bool valid = true;
      // \w also matches Unicode letters and digits, and * lets an empty name match.
      Regex r = new Regex(@"^[\w\- ()_]*$"); // Allow alpha numeric characters, dash, space, parens, and underscore
      if (!r.IsMatch(fileName)) {
        valid = false;
      }
      return valid;
    }

    /// <summary>
    /// This validates names and extensions.
    /// </summary>
    private static bool IsFileNameWithExtensionValid(string fileName) {
      bool valid = true;
      // Same set as IsFileNameValid plus dot, so names with an extension pass.
      Regex r = new Regex(@"^[\w\- ()_\.]*$"); // Allow alpha numeric characters, dash, space, parens, underscore, and dot.
      if (!r.IsMatch(fileName)) {
        valid = false;
      }
      return valid;
    }
  #endregion
  }
}

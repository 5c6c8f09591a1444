namespace LiveViewViewer {
  using System;
  using System.IO;
  using System.Web;

  public class FileHandler : IHttpHandler {

    public void ProcessRequest(HttpContext context) {
      UploadFiles(context);
    }

    public bool IsReusable {
      get {
        return false;
      }
    }

    private static void UploadFiles(HttpContext context) {
      // Only a request carrying exactly one file is handled; none or several end it silently.
      if (context.Request.Files.Count != 1) { 
        return;
      }

      // Get the file
      HttpPostedFile file = context.Request.Files[0];

      // Do some very simple checks to make sure this is reasonable to save as an Excel template
      const int FileSizeLimit = 1024 * 1024 * 2; // 2 MB
      // 2 MB is 2,097,152 bytes; a larger upload is dropped with no error returned.
      if (file.ContentLength > FileSizeLimit) {
        return;
      }

      try {

        // Get the path to save the template to
        string path = context.Request.MapPath("Tables/Templates/" + Path.GetFileName(file.FileName));

        // Check the file extension to make sure it is an Excel template
        // Sadly, we can't check for the right type of excel template (xls vs xlsx), only that it has
        // a .xlsx file extension.
        if (!path.EndsWith("xlsx", StringComparison.CurrentCultureIgnoreCase)) {
          // Only the ending of the mapped path is compared, ignoring case.
          return;
        }

        // Save the file
        file.SaveAs(path);
      } catch (ArgumentException) {
        // If the filename is not valid, drop it on the floor
      } catch (HttpException) {
        // If the file fails to save,  drop it on the floor
      }

    }

  }

}

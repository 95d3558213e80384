/*
 * Chooses the wizard page shown next or previous around the output pages. It skips the folder page
 * unless the project's OutputPageSelection has the ChangeFolders flag, and the filename page
 * unless it has ChangeFilenames.
 */
namespace MusicStudio.Classes
{
    public static class OutputPageNavigationHelper
    {
        /// <summary>
        /// Walks Next from the given page until it reaches a page the flags do not exclude, or runs
        /// out. For example, with only ChangeFilenames set and an OutputFolderPage next, that page
        /// is skipped and its own Next is tested. Without a project implementing
        /// IOutputPageSelection, the page is returned as is.
        /// </summary>
        public static Common.IWizardPage GetNextWizardPage(Common.IWizardPage realNextPage)
        {
            var outputSelection = AppInfo.GetProjectAs<Interfaces.IOutputPageSelection>();
            if(outputSelection == null || realNextPage == null)
                return realNextPage;

            while(realNextPage != null &&
                  ((realNextPage is Pages.OutputFolderPage && !outputSelection.OutputPageSelection.HasFlag(Interfaces.OutputPagesChangeOptions.ChangeFolders)) ||
                   (realNextPage is Pages.OutputFilePage && !outputSelection.OutputPageSelection.HasFlag(Interfaces.OutputPagesChangeOptions.ChangeFilenames))))
            {
                realNextPage = realNextPage.Next;
            }

            return realNextPage;
        }
        /// <summary>
        /// Mirror of GetNextWizardPage that walks Prev instead; it returns null when every earlier
        /// page is skipped.
        /// </summary>
        public static Common.IWizardPage GetPrevWizardPage(Common.IWizardPage realPrevPage)
        {
            var outputSelection = AppInfo.GetProjectAs<Interfaces.IOutputPageSelection>();
            if(outputSelection == null || realPrevPage == null)
                return realPrevPage;

            while(realPrevPage != null &&
                  ((realPrevPage is Pages.OutputFolderPage && !outputSelection.OutputPageSelection.HasFlag(Interfaces.OutputPagesChangeOptions.ChangeFolders)) ||
                   (realPrevPage is Pages.OutputFilePage && !outputSelection.OutputPageSelection.HasFlag(Interfaces.OutputPagesChangeOptions.ChangeFilenames))))
            {
                realPrevPage = realPrevPage.Prev;
            }

            return realPrevPage;
        }
    }
}

/*
 * Drives navigation through the form's pages. The workflow section maps each page name to an
 * expression whose result names the next page; "#start" gives the first page and "end" closes the
 * walk. Visited PageControllers sit in a list whose first currentIndex+1 entries are the walked
 * path, and pages beyond that are kept so moving forward again reuses them with their fields. Page
 * changes share one lock, validate the current page before moving forward and are announced
 * through events. A page menu, with special handling for photo pages, is built once at
 * construction.
 */
using CustomForms.Core.Events;
using CustomForms.Core.Expressions;
using CustomForms.Core.Helpers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CustomForms.Core
{
    public class WorkflowController
    {
        /// <summary>
        /// Matches page names containing "picture-" followed by digits; these are treated as photo
        /// pages.
        /// </summary>
        Regex PHOTO_PAGE_REGEX = new Regex("(picture-)\\d+");

        public Context Context { get; private set; }

        public event EventHandler PageCreated;

        public event EventHandler Started;

        public event FastNavigationHandler Advanced;

        public event BackNavigationHandler Back;

        public event EventHandler Finished;

        public event EventHandler ReportSubmitted;

        private List<KeyValuePair<string, Node>> Workflow { get; set; }
        public PageController CurrentPage { get; private set; }

        private bool HasPhotos { get; set; }

        /// <summary>
        /// -1 means no page is shown yet; the first SetPage raises it to 0.
        /// </summary>
        private int currentIndex = -1;
        private List<PageController> stack = new List<PageController>();

        public string InitialPage { get; private set; }
        public List<PageMenuItem> PagesMenu { get; private set; }
        public bool IsLastPage
        {
            get
            {
                try
                {
                    // Any failure, such as having no current page or no workflow entry for it,
                    // reads as not the last page.
                    string nextPage = GetNextPage(CurrentPage.PageName);
                    return nextPage.Equals("end");
                }
                catch
                {
                    return false;
                }
            }
        }

        public bool IsFormSubmitted { get; set; }

        private object pageChangeLock = new object();

        public WorkflowController(string rawJson)
        {
            this.Context = new Context(rawJson);
            // The workflow expressions must be parsed before any next page is asked for.
            Workflow = Expression.ParseExpressions(this.Context, this.Context.Workflow);
            InitialPage = GetNextPage("#start");
            LoadPagesMenu();
        }

        private void LoadPagesMenu()
        {
            Random random = new Random();
            int pageNumber = 1;
            // The walk follows the workflow from the initial page, evaluated against the data as
            // it stands now.
            bool hadFirstPhoto = false;

            PagesMenu = new List<PageMenuItem>();
            string nextPage = InitialPage;
            while (!nextPage.Equals("end"))
            {
                var pageDefinition = JObject.Parse(GetPageDefinition(nextPage));
                string title = string.Empty;
                // Ordinary pages get their title, or "Página N" where N counts every page walked,
                // photo pages included. Only the first photo page gets an entry; later ones get an
                // empty title and no item.
                if (!PHOTO_PAGE_REGEX.IsMatch(nextPage))
                {
                    title = pageDefinition.Value<string>("title");
                    if (string.IsNullOrEmpty(title)) title = $"Página {pageNumber}";
                }
                else if (!hadFirstPhoto)
                {
                    hadFirstPhoto = true;
                    HasPhotos = true;
                    title = "Primeira Foto";
                }

                if(title != string.Empty)
                {
                    // Ids come from Random, not from the page position.
                    PageMenuItem pageMenuItem = new PageMenuItem(random.Next(), nextPage, title);
                    PagesMenu.Add(pageMenuItem);
                }

                // The walk stops at the first photo page that has no data yet, so later pages are
                // left off. For a, picture-1 with data, picture-2 without data, then b, the menu
                // lists a, "Primeira Foto" and the final "#last_page" item, but not b.
                if (PHOTO_PAGE_REGEX.IsMatch(nextPage) && Context.Data.SelectToken(nextPage) == null)
                {
                    break;
                }
                nextPage = GetNextPage(nextPage);
                pageNumber++;
            }

            if (HasPhotos)
            {
                // "#last_page" is a pseudo page name that GoToPage resolves to the first
                // unfinished photo page.
                PageMenuItem finalMenuItem = new PageMenuItem(random.Next(), "#last_page", "Adicionar Nova Foto");
                PagesMenu.Add(finalMenuItem);
            }
        }

        public void Start()
        {
            SetPage(InitialPage);
            Started?.Invoke(this, EventArgs.Empty);
        }

        public void Restart()
        {
            stack = new List<PageController>();
            currentIndex = -1;
            // The start page is evaluated again, so it follows the current data. Started is not
            // raised.
            var initialPage = GetNextPage("#start");
            InitialPage = initialPage;
            SetPage(initialPage);
        }

        public void Finish()
        {
            Finished?.Invoke(this, EventArgs.Empty);
        }

        public void SubmitReport()
        {
            lock (pageChangeLock)
            {
                // A report is submitted at most once; a second call returns without raising the
                // event.
                if (IsFormSubmitted)
                {
                    return;
                }

                if (!IsPageValid(CurrentPage, nameof(CurrentPage)))
                {
                    return;
                }
                
                CurrentPage.UpdatePageData();
                // CurrentPage is cleared before ReportSubmitted is raised, so handlers see no
                // current page, and Push and Previous then stop at their null checks.
                CurrentPage = null;
                ReportSubmitted?.Invoke(this, EventArgs.Empty);
                IsFormSubmitted = true;
            }            
        }

        private void SetPage(string pageName)
        {
            PageController page = GetPageByName(pageName);

            // A page seen before is reused with its fields; a new page is built. Either way it is
            // put right after the previous page, so stack[0..currentIndex] is the path walked.
            if (page == null)
            {
                var json = GetPageDefinition(pageName);
                CurrentPage = new PageController(Context, pageName, json);
                CurrentPage.CreateFields();
            }
            else
            {
                CurrentPage = page;
                // Removing before inserting keeps one entry per page: with [A, B, C] and
                // currentIndex 0, going to B gives [A, C] and then [A, B, C] with B at index 1.
                stack.Remove(page);
            }

            currentIndex++;
            stack.Insert(currentIndex, CurrentPage);
            // Writes the page's data object into the Context, attaching it when it was newly
            // created.
            CurrentPage.UpdatePageData();
            // Raised for reused pages as well, with the page as sender.
            PageCreated?.Invoke(CurrentPage, EventArgs.Empty);
        }

        private string GetPageDefinition(string pageName)
        {
            // The definition is serialized to text because PageController parses its own copy.
            return Context.Pages[pageName].ToString();
        }

        private string GetNextPage(string currentPage)
        {
            // First throws when the page has no workflow entry. The expression is evaluated with
            // the current page name, and its result as text is the next page name.
            var resultNode = Workflow.Where(item => item.Key == currentPage).First();
            var expressionResult = resultNode.Value.Evaluate(currentPage).ToString();
            return expressionResult;
        }

        private bool ValidatePage(string pageName)
        {
            PageController page = GetPageByName(pageName);
            // The page must already be in the stack. Validate may raise that page's
            // ValidationFailed.
            bool validPage = page.Validate();
            return validPage;
        }

        public void Next(List<PageController> beforePages = null)
        {
            // beforePages lists the pages passed on the way by GoToPage and is handed to Advanced.
            string nextPage = GetNextPage(CurrentPage.PageName);
            // IsPageValid only checks for null.
            if (!IsPageValid(nextPage, "NextPage"))
            {
                return;
            }
            Push(nextPage, beforePages);
        }

        public void Push(string pageName, List<PageController> beforePages = null)
        {
            if (!IsPageValid(CurrentPage, nameof(CurrentPage)))
            {
                return;
            }

            lock (pageChangeLock)
            {
                // The move happens only when the current page validates and the target is not
                // "end", so reaching the end never creates a page. Otherwise nothing is raised.
                if (ValidatePage(CurrentPage.PageName) && pageName != "end")
                {
                    SetPage(pageName);
                    var args = new FastNavigationArgs(beforePages);
                    Advanced?.Invoke(this, args);
                }
            }
        }

        public void Previous(bool wasBackButtonPressed = false)
        {
            // Going back needs no validation.
            NavigateBackward(currentIndex - 1, wasBackButtonPressed);
        }

        private void NavigateBackward(int endIndex, bool wasBackButtonPressed = false)
        {
            lock (pageChangeLock)
            {
                if (!IsPageValid(CurrentPage, nameof(CurrentPage)))
                {
                    return;
                }

                // The arguments capture the index before and after the move.
                var args = new BackNavigationArgs(currentIndex, endIndex, wasBackButtonPressed);

                // The page being left saves its data first, so nothing entered is lost.
                CurrentPage.UpdatePageData();
                currentIndex = endIndex;
                // Going back from the first page clears the current page and the whole stack
                // without raising Back; GetNavigationState then returns an empty list.
                if (currentIndex < 0)
                {
                    CurrentPage = null;
                    stack = null;
                    return;
                }

                // Pages after the new index stay in the stack for reuse.
                CurrentPage = stack[currentIndex];
                Back?.Invoke(this, args);
            }
        }

        public void GoToPage(string pageName)
        {
            if (CurrentPage.PageName.Equals(pageName))
                return;

            var foundIndex = stack.FindIndex(item => item.PageName.Equals(pageName));
            // A page not walked yet, or walked and ahead of the current one, is reached by moving
            // forward.
            if (foundIndex == -1 || foundIndex > currentIndex)
            {
                int pageIndex = -1;
                if (HasPhotos && pageName == "#last_page")
                {
                    pageIndex = FindLastPhotoPage();
                }
                else
                {
                    pageIndex = FindPagePosition(pageName);
                }
                List<PageController> beforePages = new List<PageController>();
                string nextPage = CurrentPage.PageName;
                // Pages up to one before the target are set without validation and collected; Next
                // then validates the last of them and takes the final step. From position 0 to
                // position 3, B and C are set here and Next moves to D with beforePages [B, C].
                // Workflow positions are compared with stack indexes, which match while the walked
                // path follows the workflow from the initial page. If the position is -1 or not
                // ahead, no page is set here and Next moves one step.
                while (currentIndex + 1 < pageIndex)
                {
                    nextPage = GetNextPage(nextPage);
                    SetPage(nextPage);
                    beforePages.Add(CurrentPage);
                }
                Next(beforePages);
            }
            else if (foundIndex < currentIndex)
            {
                // A page already walked behind the current one is reached by going back, which
                // keeps the later pages for reuse.
                NavigateBackward(foundIndex);
            }
        }

        public List<string> GetNavigationState()
        {
            List<string> state = new List<string>();
            if (stack == null)
            {
                return state;
            }

            // Only the walked path is listed, not the pages kept beyond it.
            for (int i = 0; i <= currentIndex; i++)
            {
                state.Add(stack[i].PageName);
            }

            return state;
        }

        private bool IsPageValid(object page, string pageName)
        {
            var valid = true;
            // A null page is reported to the trackers as a NullReferenceException naming the
            // label, and false is returned without throwing.
            if (page == null)
            {
                valid = false;
                var ex = new NullReferenceException(pageName + " is null");
                ExceptionTracker.Track(ex);
            }
            return valid;
        }

        private PageController GetPageByName(string pageName)
        {
            return stack.Find(item => item.PageName.Equals(pageName));
        }

        /// <summary>
        /// Returns the workflow position of the page, or -1 if the workflow does not reach it. The
        /// menu can't give it, because it leaves out the photo pages after the first.
        /// </summary>
        private int FindPagePosition(string pageName)
        {
            // The initial page is position 0, the page after it is 1, and so on.
            var position = 0;
            for (var page = InitialPage; !page.Equals("end"); page = GetNextPage(page), position++)
            {
                if (page.Equals(pageName)) return position;
            }
            return -1;
        }

        private int FindLastPhotoPage()
        {
            int pageIndex = -1;
            // A local counter, separate from the field of the same name, that counts workflow
            // positions from 0.
            int currentIndex = 0;
            bool validation = true;
            string nextPage = InitialPage;
            while (!nextPage.Equals("end"))
            {
                if(PHOTO_PAGE_REGEX.IsMatch(nextPage))
                {
                    var pageDef = JObject.Parse(GetPageDefinition(nextPage));
                    var fieldsArray = Expression.ParseExpressions(Context, pageDef["required_fields"]);
                    var fields = fieldsArray?.Select(pair => pair.Key).ToList() ?? new List<string>();
                    var contextData = Context.Data.SelectToken(nextPage);

                    // A photo page counts as complete when its data exists and every key from its
                    // required_fields has a non-empty string value. The walk stops at the first
                    // incomplete one. With picture-1 complete at position 2 and picture-2 without
                    // data at position 3, the result is 3; if every photo page is complete, the
                    // result is -1.
                    validation = contextData != null && fields.All(field => !string.IsNullOrEmpty((string)contextData[field]));
                }

                if(!validation)
                {
                    pageIndex = currentIndex;
                    break;
                }

                nextPage = GetNextPage(nextPage);
                currentIndex++;
            }

            return pageIndex;
        }
    }
}

/*
 * Shows one page view at a time out of an ordered list of pages and hides the rest, like a
 * step-by-step wizard. Forward and back moves first ask the current view whether it may be left.
 * They then switch through setPageSelected, which swaps visibility, calls the new view's
 * OnAppearing and sets the next arrow's opacity.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Albelio.Solrimex.Mobile.Controls;

public partial class AlbelioPaginationBar : ContentView
{
	public EventHandler<AlbelioPagination> PageSelectedChanged;
	public event EventHandler<object> OnBackPressed;
	public event EventHandler<object> OnClosePressed;
	public AlbelioPagination SelectedPage;
	/// <summary>
	/// Number of pages a forward move jumps; it is reset to 1 after every successful jump.
	/// </summary>
	public int PageStep { get; set; }
    /// <summary>
    /// When set, the next arrow stays fully opaque on the last page, and a forward press there
    /// still runs the view's validation.
    /// </summary>
    public bool SkipLastPageCheck { get; set; }
    List<AlbelioPagination> pages = new List<AlbelioPagination>();

	public AlbelioPaginationBar()
	{
		InitializeComponent();
		PageStep = 1;
		TapGestureRecognizer prevRecognizer = new TapGestureRecognizer();
		prevRecognizer.Tapped += (s, e) => { toPrefPagePressed(); };
		prevImage.GestureRecognizers.Add(prevRecognizer);
        TapGestureRecognizer nextRecognizer = new TapGestureRecognizer();
        nextRecognizer.Tapped += (s, e) => { toNextPagePressed(); };
        nextImage.GestureRecognizers.Add(nextRecognizer);
    }

	private void next_Pressed(object sender, EventArgs e)
	{
        toNextPagePressed();
    }

    private void pref_Pressed(object sender, EventArgs e)
    {
        toPrefPagePressed();
    }

	/// <summary>
	/// Only the arrow taps raise PageSelectedChanged, and they raise it even when validation kept
	/// the same page.
	/// </summary>
	void toNextPagePressed()
	{
        toNextPage();

        if (PageSelectedChanged != null)
        {
            PageSelectedChanged(this, SelectedPage);
        }

    }
	/// <summary>
	/// On the first page (index 0, or -1 when nothing is selected), a valid back press raises
	/// OnClosePressed instead of moving.
	/// </summary>
	void toPrefPagePressed()
	{
        int index = pages.IndexOf(SelectedPage);
        if(index > 0)
        {
            if (SelectedPage.View.IsValidForPrefPage())
			{
				if(OnBackPressed != null)
				{
					// Raised before the switch, so handlers receive the page being left as sender
					// along with its Data.
					OnBackPressed(SelectedPage, SelectedPage.Data);
				}

                setPageSelected(pages[index - 1]);

            }
        }
		else
		{
			if(SelectedPage != null)
			{
				if (SelectedPage.View.IsValidForPrefPage())
				{
					if(OnClosePressed != null)
					{
                        OnClosePressed(this, new EventArgs());
                    }
                }
            }
		}
    }

	void toNextPage()
	{
        if (SelectedPage != null)
        {
            int index = pages.IndexOf(SelectedPage);
            if (index < (pages.Count - 1))
            {
                if (SelectedPage.View.IsValidForNextPage())
                {
                    setPageSelected(pages[index + PageStep]);
                    PageStep = 1;
                }
            }
			else
			{
				if(SkipLastPageCheck)
				{
                    // The result is discarded, so the call serves only to run the view's own check
                    // on the last page.
                    SelectedPage.View.IsValidForNextPage();
                }
			}
        }
    }

	public int AmountOfPages
	{
		get { return pages.Count; }
	}

	public void AddTab(AlbelioPagination page)
	{
		page.View.IsVisible = false;
		pages.Add(page);

        // A page's own request to advance goes through the same validation as the arrow but does
        // not raise PageSelectedChanged.
        page.View.toNextPage += (sender, e) =>
        {
            toNextPage();
        };

        updateBar();
	}

    public void InsertTab(AlbelioPagination page, int index)
    {
        page.View.IsVisible = false;
        pages.Insert(index, page);

        // Unlike AddTab, inserting a tab selects it at once.
        setPageSelected(page);
        page.View.toNextPage += (sender, e) =>
        {
            toNextPage();
        };

        updateBar();
    }

    public void RemoveTab(AlbelioPagination page)
    {
        pages.Remove( page );
        updateBar();
    }

    public void setPageSelected(AlbelioPagination page)
	{
        // Reselecting the current page skips OnAppearing and the bar refresh.
        if (SelectedPage == page)
            return;

        if (SelectedPage != null && SelectedPage.View != null)
        {
            SelectedPage.View.IsVisible = false;
        }

        SelectedPage = page;
        if (page.View != null)
        {
            page.View.IsVisible = true;
            page.View.OnAppearing();
        }

        updateBar();
    }

	void updateBar()
	{
		int index = pages.IndexOf(SelectedPage);

        // With 3 pages and index 2 selected, 2 >= 2, so the arrow is dimmed to 0.4.
        if (index >= (pages.Count - 1) && !SkipLastPageCheck)
		{
			nextImage.Opacity = 0.4;
		}
		else
            nextImage.Opacity = 1;

        nextButton.Opacity = nextImage.Opacity;
    }

    public void OnAppearing()
    {
        if (SelectedPage == null)
        {
            // Needs at least one tab, since First throws on an empty list.
            setPageSelected(pages.First());
            
        }
        else
        {
            if (SelectedPage.View != null)
            {
                SelectedPage.View.OnAppearing();
            }
        }
    }

    /// <summary>
    /// The index is an offset from the current page: with current 1, offset 2 and 4 pages, page 3
    /// opens. No validation is asked.
    /// </summary>
    public void MoveToPage(int index)
    {
        int current = pages.IndexOf(SelectedPage);

        if ((current + index) < pages.Count)
        {
            setPageSelected(pages[current + index]);
            PageStep = 1;
        }
    }

    public void MoveToNextPage()
    {
        if (SelectedPage != null)
        {
            int index = pages.IndexOf(SelectedPage);
            if (index < (pages.Count - 1))
            {
                setPageSelected(pages[index + PageStep]);
                PageStep = 1;
            }
        }
    }

    /// <summary>
    /// Indexes past the end open the last page; for example, 7 with 5 pages opens index 4.
    /// </summary>
    public void OpenPage(int index)
    {
        if(index < pages.Count)
        {
            setPageSelected(pages[index]);
            PageStep = 1;
        }
        else
        {
            setPageSelected(pages[pages.Count - 1]);
            PageStep = 1;
        }
    }

	/// <summary>
	/// This is -1 while no page is selected.
	/// </summary>
	public int CurrentStep
	{
		get { return pages.IndexOf(SelectedPage); }
	}

    /// <summary>
    /// Switches straight to the last page without validation, OnAppearing or the early return for
    /// the same page.
    /// </summary>
    public void OpenLastPageWithoutLoading()
    {
        SelectedPage.View.IsVisible = false;
        SelectedPage = pages.Last();
        SelectedPage.View.IsVisible = true;


        updateBar();
    }
}

public class AlbelioPagination
{
    public AlbelioPagination()
    {
    }

    public IAlbelioPaginationPage View { get; set; }
    public object Data { get; set; }
}

/*
 * Loads the current loss events once, when the component initialises, and builds the carousel
 * settings from their count. Three slides are shown by default, two below the 1100 breakpoint and
 * one below 860. Manual navigation moves currentIndex in steps of three.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Services;
using Fenrerix.Models.CaseCards;
using WMBlazorSlickCarousel.WMBSC;

namespace Fenrerix.Client.Shared.LossEvents;

public partial class SytenexLossEventsCarousel
{
	[Inject] private ILossEventService LossEventService { get; set; }

	private List<LossEventInfo> _lossEvents = new();
	public WMBlazorSlickCarousel.WMBSC.BlazorSlickCarousel theCarousel;
	public WMBSCInitialSettings configurations;
	private int currentIndex = 0;

	protected override async Task OnInitializedAsync()
	{
		// The events are loaded before the settings are built, because the dots options depend on
		// how many events there are.
		IEnumerable<LossEventInfo> lossEventInfos = await LossEventService.GetAllCurrentLossEventsInfosAsync();
		_lossEvents = lossEventInfos.ToList();

		await base.OnInitializedAsync();

		//initial settings
		var carouselSetting1 = new WMBSCSettings()
		{
			slidesToShow = 2,
			infinite = false,
			arrows = true,
			dots = _lossEvents.Count > 2,
		};

		var resCarousel = new WMBSCResponsiveSettings()
		{
			breakpoint = 1100, //Breakpoint again for this setting
			settings = carouselSetting1

		};

		//initial settings
		var carouselSetting2 = new WMBSCSettings()
		{
			slidesToShow = 1,
			infinite = false,
			arrows = true,
		};

		var resMob = new WMBSCResponsiveSettings()
		{
			breakpoint = 860, //Breakpoint again for this setting
			settings = carouselSetting2

		};

		// The narrow and wide responsive settings are passed together, each with its own
		// breakpoint.
		var listRes = new List<WMBSCResponsiveSettings>();
		listRes.Add(resMob);
		listRes.Add(resCarousel);

		configurations = new WMBSCInitialSettings()  //defaults 
		{
			arrows = true,
			dots = _lossEvents.Count > 3,
			slidesToShow = 3,
			slidesToScroll = 3,
			infinite = false,
			responsive = listRes,
		};

	}

	private void PreviousSlide()
	{
		// The index steps back one page of three and stops at zero. For example, 2 becomes -1 and
		// is then clamped to 0.
		currentIndex -= 3;
		if (currentIndex < 0)
		{
			currentIndex = 0;
		}
	}

	private void NextSlide()
	{
		currentIndex += 3;
		// The index steps forward and is clamped to the last event. For example, with 5 events,
		// index 3 becomes 6 and is then set to 4.
		if (currentIndex >= _lossEvents.Count)
		{
			currentIndex = _lossEvents.Count - 1;
		}
	}

	private void GoToSlide(int index)
	{
		// The index is taken as given, with no range check.
		currentIndex = index;
	}

}

/*
 * Dispatches a render request by the runtime type of the data. For that report kind it creates a
 * new renderer and passes it the data and the output file name. The first matching case wins, and
 * a type that matches no case leads to no renderer call.
 */
using System.Threading.Tasks;

using RacingLeagueTools.Renderer.Models.Data;

namespace RacingLeagueTools.Renderer {
	
	public class Renderer : IRenderer {
		public void Render<T>(RenderTheme theme, string fileName, T data) where T : Data {
			switch(data) {
				case RaceResultsData raceResultsData:
					new RaceResultsRenderer().Render(raceResultsData, fileName);
					break;
				case DriverStandingsData driverStandingsData:
					new DriverStandingsRenderer().Render(driverStandingsData, fileName);
					break;
				case TeamStandingsData teamStandingsData:
					new TeamStandingsRenderer().Render(teamStandingsData, fileName);
					break;
				case LineupData lineupData:
					new LineupsRenderer().Render(lineupData, fileName);
					break;
				case QualResultsData qualResultsData:
					new QualResultsRenderer().Render(qualResultsData, fileName);
					break;
				case StatisticsData statisticsData:
					new StatisticsRenderer().Render(statisticsData, fileName);
					break;
			}
		}

		/// <summary>
		/// Runs the synchronous Render on a thread-pool thread so the caller can await it.
		/// Exceptions from rendering surface when the task is awaited.
		/// </summary>
		public async Task RenderAsync<T>(RenderTheme theme, string fileName, T data) where T : Data {
			await Task.Run(() => { Render(theme, fileName, data); });
		}
	}
}

/*
 * Contract to render any Data-derived value, given a theme and file name, either synchronously or
 * asynchronously.
 */
namespace RacingLeagueTools.Renderer
{
	public interface IRenderer
	{
		void Render<T>(RenderTheme theme, string fileName, T data) where T : Data;
		Task RenderAsync<T>(RenderTheme theme, string fileName, T data) where T : Data;
	}
}

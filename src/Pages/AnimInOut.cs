/*
 * Declares async show and hide animations; TermsView implements both and ignores reload.
 */
using System.Threading.Tasks;

namespace footprint.Pages
{
	public interface AnimInOut
	{
        Task inAnim(bool reload = true);
        Task outAnim();
	}
}

/*
 * Authorized page at /PLC, with FPS set to 2, that exposes the M, X, Y and S register maps of the
 * main service's PLC for display.
 */
using Leader.PLC;
using Leader.Services;
using Microsoft.AspNetCore.Components;

namespace Leader.Components.Pages.PLC
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Route("/PLC")]
    public partial class PLC : ComponentBaseEx
	{
        public override double FPS { get; set; } = 2;

        [Inject] MainService main { get; set; }
        /// <summary>
        /// Yields the four maps lazily in M, X, Y, S order, so each is read from main.PLC only when
        /// enumerated.
        /// </summary>
        public IEnumerable<Dictionary<int, M_Value>> GetRegs()
        {
            yield return this.main.PLC.M_Values;
            yield return this.main.PLC.X_Values;
            yield return this.main.PLC.Y_Values;
            yield return this.main.PLC.S_Values;
        }
    }
}

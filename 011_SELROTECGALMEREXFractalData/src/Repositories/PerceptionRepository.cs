/*
 * Repository for perceptions that adds nothing to its generic base behaviour.
 */
namespace SELROTEC.GALMEREX.Fractal.Data.Repositories
{
    public class PerceptionRepository : FractalRepositoryBase<Perception>
    {
        public PerceptionRepository(FractalDbContext fractalDbContext) : base(fractalDbContext)
        {
        }
     
    }
}

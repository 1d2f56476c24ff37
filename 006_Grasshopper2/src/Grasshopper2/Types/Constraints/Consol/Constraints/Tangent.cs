/*
 * Makes two curves tangent through their carriers by driving GeneralisedCircle.Product of the two
 * carriers to Sign, which is kept at −1 or +1. The residual is reader.Scale times the gap. Nearest
 * reads the current sketch and picks the sign of the current product, so a product of zero picks
 * +1.
 */
using System.Collections.Immutable;

namespace Grasshopper2.Types.Constraints.Consol.Constraints;
internal sealed class Tangent : Constraint {
  public Tangent(Entity first, Entity second, int sign) {
    First = first;
    Second = second;
    Sign = sign < 0 ? -1 : 1;
    Entities = [first, second];
  }

  public static Tangent Nearest(Sketch sketch, Entity first, Entity second) {
    var reader = new Reader(sketch);
    var product = GeneralisedCircle.Product(reader.Carrier(first), reader.Carrier(second));
    return new Tangent(first, second, product.Value < 0 ? -1 : 1);
  }

  public Entity First { get; }

  public Entity Second { get; }

  public int Sign { get; }

  public override ImmutableArray<Entity> Entities { get; }

  public override int Count => 1;

  public override ImmutableArray<Dual> Evaluate(Reader reader) {
    var product = GeneralisedCircle.Product(reader.Carrier(First), reader.Carrier(Second));
    return [reader.Scale * (product - Sign)];
  }
}

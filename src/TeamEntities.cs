/*
 * Pairs one player with a list of entities that starts empty.
 */
using System.Collections.Generic;

public class TeamEntities
{
    public WarpartyPlayer Owner;
    public List<BaseEntity> Entities = new List<BaseEntity>();
}

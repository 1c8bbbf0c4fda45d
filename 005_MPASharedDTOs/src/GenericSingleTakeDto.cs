/*
 * Base for single takes; it adds nothing to GenericTakeDto itself.
 */
using System;

namespace MPA.Shared.DTOs
{
    [Serializable]
    public abstract class GenericSingleTakeDto : GenericTakeDto
    {
    }
}

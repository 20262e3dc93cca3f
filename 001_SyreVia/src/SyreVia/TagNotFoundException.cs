/*
 * Reports a missing XML tag, appending its name straight after the message's colon.
 */
using System;

namespace SyreVia
{
    public class TagNotFoundException : Exception
    {
        public TagNotFoundException(String tagName)
            : base("Erro ao localizar no XML a tag:" + tagName)
        {
        }
    }
}

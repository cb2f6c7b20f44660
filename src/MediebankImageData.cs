/*
 * Image content type for imported bank images; Id keeps the bank's id so listings can flag them as
 * downloaded.
 */
using EPiServer.Core;
using EPiServer.DataAnnotations;

namespace Mediebank.Optimizely
{
    [ContentType(GUID = "3ecf2d38-4d37-406a-a63c-291314af5696", AvailableInEditMode = false)]
    public class MediebankImageData : ImageData
    {
        public virtual string Id { get; set; }
    }
}

/*
 * Contract for a set of entities that can be filled from XML streams or entity objects, pruned,
 * reset, and observed through a read-only observable collection.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using sydeTro.RevitPlugin.Model.Entities;

namespace sydeTro.RevitPlugin.Model.Catalog {
    internal interface ICatalog {
        void AddEntityFromStream(Stream xml);
        
        void AddEntityFromStreamAutoDownload(Stream xml, Func<string, Stream> downloadChild);
        void AddEntity(Entity entity);
        void RemoveEntity(Entity entity);
        void Reset();
        ReadOnlyObservableCollection<Entity> AvailableEntities { get; }
    }
}

/*
 * Builds an in-memory catalog of entities read from XML streams. Raw EntityType records are cached
 * by id in a case-insensitive map, and each Entity receives FetchXml as its lookup for related
 * records. Built entities are kept in a second map for de-duplication and in an observable list
 * that AvailableEntities exposes read-only. The three loaders differ in how they register related
 * records: from the same stream, under a supplied id, or by downloading each missing child through
 * a callback.
 */
using sydeTro.RevitPlugin.Model.Entities;
using sydeTro.RevitPlugin.Model.Odthx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;



namespace sydeTro.RevitPlugin.Model.Catalog
{
    class Catalog : ICatalog
    {
        Dictionary<string, EntityType> xmlEntities = new Dictionary<string, EntityType>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, Entity> availableEntities = new Dictionary<string, Entity>(StringComparer.OrdinalIgnoreCase);
        ObservableCollection<Entity> loadedEntities = new ObservableCollection<Entity>();
        private ReadOnlyObservableCollection<Entity> roLoadedEntities = null;
        public Catalog()
        {

        }

        /// <summary>
        /// Replaces every collection rather than clearing it, so a wrapper handed out earlier keeps
        /// showing the old list; the next read of AvailableEntities builds a new wrapper.
        /// </summary>
        public void Reset()
        {
            xmlEntities = new Dictionary<string, EntityType>(StringComparer.OrdinalIgnoreCase);
            availableEntities = new Dictionary<string, Entity>(StringComparer.OrdinalIgnoreCase);
            loadedEntities = new ObservableCollection<Entity>();
            roLoadedEntities = null;
        }

      

        public ReadOnlyObservableCollection<Entity> AvailableEntities 
        {
            get
            {
                return roLoadedEntities ?? (roLoadedEntities = new ReadOnlyObservableCollection<Entity>(loadedEntities));
            }
        }



        /// <summary>
        /// An entity whose id is already present, in any letter case, is ignored.
        /// </summary>
        public void AddEntity(Entity entity)
        {
            if (availableEntities.ContainsKey(entity.Id)) return;
            availableEntities.Add(entity.Id, entity);
            loadedEntities.Add(entity);
        }

        public void RemoveEntity(Entity entity)
        {
            if (availableEntities.ContainsKey(entity.Id))
            {
                loadedEntities.Remove(availableEntities[entity.Id]);
                availableEntities.Remove(entity.Id);
            }
        }




        public void AddEntityFromStream(Stream xml)
        {
            var opendthx = OdthxSerialization.LoadOdthx(xml);
            if (opendthx.entities.Count() == 0) return;
            // Every record in the stream is cached under its own id, and then the first record's
            // relations are replaced by references to the rest: records A, B, C leave A relating
            // to B and C.
            opendthx.entities.ToList().ForEach((X) => SyncXml(X.id, X));
            EntityType entity = opendthx.entities[0];
            List<string> refs = opendthx.entities.Skip(1).Select(X => X.id).ToList();
            var relations = refs.ToList().Select(X => new RelationType { Ref = X }).ToList();
            entity.relations = relations.ToArray();
            Entity e = new Entity(opendthx.entities[0], (X) => FetchXml(X));
            AddEntity(e);
        }



        public void AddEntityFromStreamWithId(Stream xml, string id)
        {
            var opendthx = OdthxSerialization.LoadOdthx(xml);
            if (opendthx.entities.Count() == 0) return;
            // All records are cached under the one given id, so only the first one stored under it
            // is kept.
            opendthx.entities.ToList().ForEach((X) => SyncXml(id, X));
            Entity e = new Entity(opendthx.entities[0], (X) => FetchXml(X));
            AddEntity(e);
        }


        /// <summary>
        /// Only the first record in the stream is cached, and its relations are fetched one level
        /// deep through RegisterChildren.
        /// </summary>
        public void AddEntityFromStreamAutoDownload(Stream xml, Func<string, Stream> downloadChild)
        {
            var opendthx = OdthxSerialization.LoadOdthx(xml);
            if (opendthx.entities.Count() == 0) return;
            EntityType entity = opendthx.entities[0];
            SyncXml(entity.id, entity);
            if (entity.relations.Count() > 0)
            {
                RegisterChildren(entity.relations, downloadChild);
            }
            Entity e = new Entity(entity, (X) => FetchXml(X));
            AddEntity(e);
        }

        private void RegisterChildren(RelationType[] relations, Func<string, Stream> downloadChild)
        {
            foreach(var child in relations)
            {
                if (string.IsNullOrEmpty(child.Ref)) continue;
                string n = child.Ref;
                // Ids already cached are not downloaded again.
                if (FetchXml(n) != null) continue;
                // The downloaded stream is disposed here. The child is cached under the reference
                // id and added as an entity, but its own relations are not followed.
                using (var xml = downloadChild(n)) AddEntityFromStreamWithId(xml, n);
            }
        }

        private EntityType FetchXml(string sydeTroId)
        {
            if(String.IsNullOrWhiteSpace(sydeTroId)) return null;
            if (!xmlEntities.ContainsKey(sydeTroId)) return null;
            return xmlEntities[sydeTroId];
        }

        /// <summary>
        /// First write wins: a later record whose id is already present is dropped.
        /// </summary>
        private void SyncXml(string id, EntityType x)
        {
            if (!xmlEntities.ContainsKey(id))
            {
                xmlEntities.Add(id, x);
            }


        }
    }
}

using System;
using System.Collections.Generic;
using Rennetor.LiveLink.Core;

using SolidWorks = SolidWorks.Interop.sldworks;

namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    /// <summary>
    /// The class required to implement a selection transfer to RENNETOR.
    /// There is a difference between the old and the new methods. 
    /// The old method (default or child mode) identifies the parent entity. The new identifies children using entities below a highlevel object..
    /// 1: Old; consists of model name, feature name, face id, which is all that is required to generate a selection in RENNETOR 
    /// (example: Model_Name_Component256_Feature11425_Face1)
    /// 2: New; consists of feature output type (FeatureOutputIndex), ModelName, DocumentName, entity type (EntityType), Parent Body, Id, and 
    /// IsMigratedOrMerged. Each id is stored as byte arrays. The id of the body is known as the parent body id, 
    /// and the id of the entity is known as the entity id. The entity is saved below the body found in the file structure.
    /// </summary>
    public class SelectionEntity
    {
        #region Fields

        private object m_SelectionEntityOrigin;

        private object m_SelectionEntityCurrentLevel;

        private string m_ModelName = string.Empty;

        private string m_EntityName = string.Empty;

        // The type of entity
        // Must be in sync with Constructor!!!
        private int m_SelectionEntityType = UNSUPPORTED;
        /// <summary>
        /// These values are compared as numbers, so changing any of them changes how existing type
        /// values are read.
        /// </summary>
        public static readonly int UNSUPPORTED = -1;
        public static readonly int EDGE = 1;
        public static readonly int FACE = 2;
        public static readonly int VERTEX = 3;
        public static readonly int COMPONENT = 20;
        public static readonly int BODYFEATURE = 22;
        public static readonly int HELIX = 26;
        public static readonly int SURFACEBODY = 75;
        public static readonly int SOLIDBODY = 76;
        public static readonly int BODYFOLDER = 118;

        // The id of the entity lowest in hierarchy, being stored as a byte array.
        private byte[] m_EntityId = new byte[0];

        // The id of the body this entity is found under, being stored as a byte array.
        private byte[] m_ParentBodyId = new byte[0];

        // The selection transfer (SelectionNameAndDefinitionString in AssociatedSelectionNameAndDefinition) linked to this SelectionEntity
        // in the selection transfer load/migration/merge-process
        private string m_ParentSelectionName = string.Empty;

        private string m_DocumentName = string.Empty;

        private bool m_IsMigratedOrMerged;

        /// <summary>
        /// Starts at UNSUPPORTED (-1) until assigned.
        /// </summary>
        private int m_FeatureOutputType = UNSUPPORTED;

        private string m_FeatureName = string.Empty;

        private bool m_IsLoadedFromComponent;

        /// <summary>
        /// Used as the grouping key for assembly saves; all entities of one selection are expected
        /// to share it, because only the first is read.
        /// </summary>
        private string m_LoadedSelectionName = string.Empty;

        /// <summary>
        /// Always created by both constructors, so GetLinkedSelections never returns null.
        /// </summary>
        private List<SelectionEntity> m_LinkedSelections;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionEntity"/> class.
        /// </summary>
        public SelectionEntity()
        {
            m_LinkedSelections = new List<SelectionEntity>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionEntity"/> class.
        /// </summary>
        /// <param name="entityId">The entity id.</param>
        public SelectionEntity(byte[] entityId)
        {
            EntityId = entityId;
            m_LinkedSelections = new List<SelectionEntity>();
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the SelectionEntity origin.
        /// </summary>
        /// <value>
        /// The SelectionEntity origin.
        /// </value>
        public object SelectionEntityOrigin
        {
            get
            {
                return this.m_SelectionEntityOrigin;
            }
            set
            {
                this.m_SelectionEntityOrigin = value;
            }
        }

        /// <summary>
        /// Gets the selection entity object current level.
        /// </summary>
        /// <value>
        /// The selection entity object current level.
        /// </value>
        public object SelectionEntityObjectCurrentLevel
        {
            get
            {
                return this.m_SelectionEntityCurrentLevel;
            }
            set
            {
                this.m_SelectionEntityCurrentLevel = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the model.
        /// </summary>
        /// <value>
        /// The name of the model.
        /// </value>
        public string ModelName
        {
            get
            {
                return this.m_ModelName;
            }
            set
            {
                this.m_ModelName = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the entity.
        /// </summary>
        /// <value>
        /// The name of the entity.
        /// </value>
        public string EntityName
        {
            get
            {
                return this.m_EntityName;
            }
            set
            {
                this.m_EntityName = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the selection entity.
        /// </summary>
        /// <value>
        /// The type of the SelectionEntity.
        /// </value>
        public int SelectionEntityType
        {
            get
            {
                return this.m_SelectionEntityType;
            }
            set
            {
                this.m_SelectionEntityType = value;
            }
        }

        /// <summary>
        /// Gets or sets the id of the entity lowest in hierarchy, being stored as a byte array.
        /// </summary>
        /// <value>
        /// Id of the entity.
        /// </value>
        public byte[] EntityId
        {
            get
            {
                return this.m_EntityId;
            }
            set
            {
                this.m_EntityId = value;
            }
        }

        /// <summary>
        /// Gets or sets the id of the body this entity is found under, being stored as a byte array.
        /// </summary>
        /// <value>
        /// The Id of the body this entity is found under.
        /// </value>
        public byte[] ParentBodyId
        {
            get
            {
                return this.m_ParentBodyId;
            }
            set
            {
                this.m_ParentBodyId = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the selection transfer.
        /// </summary>
        /// <value>
        /// The name of the selection transfer.
        /// </value>
        public string ParentSelectionName
        {
            get
            {
                return this.m_ParentSelectionName;
            }
            set
            {
                this.m_ParentSelectionName = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the document.
        /// </summary>
        /// <value>
        /// The name of the document.
        /// </value>
        public string DocumentName
        {
            get
            {
                return this.m_DocumentName;
            }
            set
            {
                this.m_DocumentName = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is an assembly or a part.
        /// </summary>
        /// <value>
        /// A bool that is true if the selection is from a part document
        /// </value>
        public bool IsMigratedOrMerged
        {
            get
            {
                return this.m_IsMigratedOrMerged;
            }
            set
            {
                this.m_IsMigratedOrMerged = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the assembly or part.
        /// </summary>
        /// <value>
        /// The type of the assembly or part.
        /// </value>
        public int FeatureOutputType
        {
            get
            {
                return this.m_FeatureOutputType;
            }
            set
            {
                this.m_FeatureOutputType = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the feature.
        /// </summary>
        /// <value>
        /// The name of the feature.
        /// </value>
        public string FeatureName
        {
            get
            {
                return this.m_FeatureName;
            }
            set
            {
                this.m_FeatureName = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the selection was loaded from a component - or was loaded from an assembly.
        /// </summary>
        /// <value>
        /// A bool that is true if the selection was loaded from an component.
        /// </value>
        public bool IsLoadedFromComponent
        {
            get
            {
                return m_IsLoadedFromComponent;
            }
            set
            {
                m_IsLoadedFromComponent = value;
            }
        }

        /// <summary>
        /// Gets a list of selection entities linked to this particular selection entity.
        /// </summary>
        /// <value>
        /// The get linked selections.
        /// </value>
        public List<SelectionEntity> GetLinkedSelections
        {
            // Returns the live list, so callers can change the links directly.
            get
            {
                return m_LinkedSelections;
            }
        }

        /// <summary>
        /// Gets a list of selection entities linked to this particular selection entity. Use this version of the method to load the contents from file into RENNETOR,
        /// which as it is currently developed need the list of objects in a format not compatible with reflections (Convert.toType instead of CType[toObj]).
        /// </summary>
        /// <value>
        /// The get linked selections.
        /// </value>
        public List<object> GetLinkedSelectionsReflectionFriendly
        {
            get
            {
                List<object> reflectionFriendly = new List<object>();
                foreach (var le in m_LinkedSelections)
                {
                    reflectionFriendly.Add(le);
                }
                return reflectionFriendly;
            }
        }

        /// <summary>
        /// Adds the linked selection.
        /// </summary>
        /// <param name="selectionEntity">The selection entity.</param>
        public void AddLinkedSelection(SelectionEntity selectionEntity)
        {
            m_LinkedSelections.Add(selectionEntity);
        }

        /// <summary>
        /// Gets or sets the name of the loaded selection (LoadedSelectionName from AssociatedSelectionNameAndDefinition).
        /// </summary>
        /// <value>
        /// The name of the loaded selection (LoadedSelectionName from AssociatedSelectionNameAndDefinition).
        /// </value>
        public string LoadedSelectionName
        {
            get
            {
                return m_LoadedSelectionName;
            }
            set
            {
                m_LoadedSelectionName = value;
            }
        }

        #endregion

    }

}

/*
 * Holds one shared set of application services and exposes it through the static Instance
 * property, so code anywhere can reach them. A caller builds the object with all eleven services
 * through the constructor and then registers it with SetInstance. Until that happens, Instance
 * returns null. Each service sits in a readonly field with a matching get-only property, so the
 * set of services cannot change after construction. Only the whole registered object can be
 * replaced.
 */
using Dratavo.Domain.Events;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;
using Dratavo.Model.Mapping;
using Dratavo.Radium.Games.GameInstanceGameAdapters;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Mods;
using Dratavo.Server.Communication;

namespace Dratavo.Radium.Core
{
    /// <summary>
    /// Static holder for commonly used services.
    /// </summary>
    public class BadServiceLocator
    {
        private readonly IModelMapper _modelMapper;
        private readonly IEventBusService _eventBusService;
        private readonly IGameRepository _gameRepository;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IAddonServiceClient _addonServiceClient;
        private readonly IProjectUpdateService _projectUpdateService;
        private readonly IInstallTaskManagerProvider _installTaskManagerProvider;
        private readonly IInstallTaskFactory _installTaskFactory;
        private readonly GameInstanceGameAdapterFactory _gameInstanceGameAdapterFactory;
        private readonly IProjectRepository _projectRepository;
        private readonly Domain.Operation.IOperationRepository _operationRepository;
        /// <summary>
        /// This static field is shared by the whole process. It stays null until SetInstance runs,
        /// and after that readers see whichever object was registered last.
        /// </summary>
        private static BadServiceLocator _badServiceLocator;
        public static BadServiceLocator Instance => _badServiceLocator;
        public IModelMapper ModelMapper => _modelMapper;
        public IEventBusService EventBusService => _eventBusService;
        public IGameRepository GameRepository => _gameRepository;
        public IGameInstanceRepository GameInstanceRepository => _gameInstanceRepository;
        public IAddonServiceClient AddonServiceClient => _addonServiceClient;
        /// <summary>
        /// This property returns the service passed in as projectUpdateService, even though its own
        /// name is different.
        /// </summary>
        public IProjectUpdateService ModUpdateService => _projectUpdateService;
        public IInstallTaskManagerProvider InstallTaskManagerProvider => _installTaskManagerProvider;
        public IInstallTaskFactory InstallTaskFactory => _installTaskFactory;
        public GameInstanceGameAdapterFactory GameInstanceGameAdapterFactory => _gameInstanceGameAdapterFactory;
        public IProjectRepository ProjectRepository => _projectRepository;
        public Domain.Operation.IOperationRepository OperationRepository => _operationRepository;

        /// <summary>
        /// Every argument is stored as given, with no null checks, so a null service only shows up
        /// when a caller uses the matching property.
        /// </summary>
        public BadServiceLocator(
            IModelMapper modelMapper,
            IEventBusService eventBusService,
            IGameRepository gameRepository,
            IGameInstanceRepository gameInstanceRepository,
            IAddonServiceClient addonServiceClient,
            IProjectUpdateService projectUpdateService,
            IInstallTaskManagerProvider installTaskManagerProvider,
            IInstallTaskFactory installTaskFactory,
            GameInstanceGameAdapterFactory gameInstanceGameAdapterFactory,
            IProjectRepository projectRepository,
            Domain.Operation.IOperationRepository operationRepsitory)
        {
            _modelMapper = modelMapper;
            _eventBusService = eventBusService;
            _gameRepository = gameRepository;
            _gameInstanceRepository = gameInstanceRepository;
            _addonServiceClient = addonServiceClient;
            _projectUpdateService = projectUpdateService;
            _installTaskManagerProvider = installTaskManagerProvider;
            _installTaskFactory = installTaskFactory;
            _gameInstanceGameAdapterFactory = gameInstanceGameAdapterFactory;
            _projectRepository = projectRepository;
            _operationRepository = operationRepsitory;
        }

        /// <summary>
        /// This replaces the registered object unconditionally and without locking. Passing null
        /// clears it. Code that read Instance earlier keeps whatever object it got back then.
        /// </summary>
        public static void SetInstance(BadServiceLocator badServiceLocator)
        {
            _badServiceLocator = badServiceLocator;
        }


    }
}

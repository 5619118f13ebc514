-- The database schema that DatabaseService, CodeQueryService, Uploader and Reader use, and the
-- planning-code rows that ClearanceSettingManager and SunlightManager read.
-- utf8mb4 throughout; ids as VARCHAR(36) (MySql.Data turns CHAR(36) into Guid); flags as
-- TINYINT(1); JSON as text; no foreign keys (the code writes child rows first). Each table has
-- the unique key its upserts need.

CREATE TABLE project_table (
  project_id VARCHAR(36) NOT NULL, project_name VARCHAR(64) NOT NULL, user_id INT NOT NULL,
  commit_linklist LONGTEXT NULL, latest_commit_id INT NULL, latest_commit_content VARCHAR(255) NULL,
  active TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (project_id), KEY ix_user_active (user_id, active)) DEFAULT CHARSET=utf8mb4;

CREATE TABLE commit_table (
  project_id VARCHAR(36) NOT NULL, commit_id INT NOT NULL, commit_content VARCHAR(255) NULL, parent_commit_id INT NULL,
  PRIMARY KEY (project_id, commit_id)) DEFAULT CHARSET=utf8mb4;

CREATE TABLE global_managers (
  project_id VARCHAR(36) NOT NULL, commit_id INT NOT NULL, user_id INT NOT NULL,
  setting_manager LONGTEXT NULL, site_manager LONGTEXT NULL, location_manager TEXT NULL,
  PRIMARY KEY (project_id, commit_id)) DEFAULT CHARSET=utf8mb4;

CREATE TABLE ratio_settings (
  project_id VARCHAR(36) NOT NULL, commit_id INT NOT NULL, user_id INT NOT NULL,
  building_is_prepared TINYINT(1) NOT NULL DEFAULT 0, unit_ratio_list LONGTEXT NULL, building_ratio_list LONGTEXT NULL,
  PRIMARY KEY (project_id, commit_id)) DEFAULT CHARSET=utf8mb4;

CREATE TABLE unit_library (
  unit_id VARCHAR(36) NOT NULL, inner_area DOUBLE NOT NULL, tag VARCHAR(32) NOT NULL,
  subtag VARCHAR(32) NULL, base_offset VARCHAR(128) NULL,          -- read but never written
  points LONGTEXT NULL, rooms LONGTEXT NULL,
  PRIMARY KEY (unit_id)) DEFAULT CHARSET=utf8mb4;

CREATE TABLE unit_in_one_floor (
  unit_id VARCHAR(36) NOT NULL, building_prototype_id VARCHAR(36) NOT NULL, base_unit_id VARCHAR(36) NULL,
  building_base_offset VARCHAR(128) NULL, unit_mutation_tag VARCHAR(16) NULL,
  PRIMARY KEY (unit_id), KEY ix_uiof_bp (building_prototype_id)) DEFAULT CHARSET=utf8mb4;

CREATE TABLE profile_table (
  building_prototype_id VARCHAR(36) NOT NULL, out_profile LONGTEXT NULL,
  PRIMARY KEY (building_prototype_id)) DEFAULT CHARSET=utf8mb4;

CREATE TABLE airshaft_table (
  guid VARCHAR(36) NOT NULL, building_prototype_id VARCHAR(36) NOT NULL,
  profile LONGTEXT NULL, buildingbase_offset_vector VARCHAR(128) NOT NULL,
  PRIMARY KEY (guid), KEY ix_bp (building_prototype_id)) DEFAULT CHARSET=utf8mb4;
CREATE TABLE halfarea_table         LIKE airshaft_table;
CREATE TABLE zeroarea_table         LIKE airshaft_table;
CREATE TABLE suncalbound_table      LIKE airshaft_table;
CREATE TABLE mainfacade_bound_table LIKE airshaft_table;

CREATE TABLE creating_building_prototype_table (
  building_prototype_id VARCHAR(36) NOT NULL, tag VARCHAR(64) NULL, type_tag VARCHAR(16) NULL,
  unit_id_list TEXT NULL, airshaft_id_list TEXT NULL, halfarea_id_list TEXT NULL, zeroarea_id_list TEXT NULL,
  suncalbound_id_list TEXT NULL, mainfacade_bound_id_list TEXT NULL,
  user_id INT NOT NULL, project_id VARCHAR(36) NOT NULL, preview_image_url VARCHAR(1024) NULL, commit_id INT NOT NULL,
  PRIMARY KEY (building_prototype_id), KEY ix_proj (project_id)) DEFAULT CHARSET=utf8mb4;

CREATE TABLE using_building_prototype_table (
  using_building_prototype_id VARCHAR(36) NOT NULL, base_building_prototype_id VARCHAR(36) NULL,
  tag VARCHAR(64) NULL, type_tag VARCHAR(16) NULL, height_data TEXT NOT NULL,
  user_id INT NOT NULL, project_id VARCHAR(36) NOT NULL, commit_id INT NOT NULL,
  PRIMARY KEY (using_building_prototype_id)) DEFAULT CHARSET=utf8mb4;

CREATE TABLE custom_building_prototype_table (
  custom_building_prototype_id VARCHAR(36) NOT NULL, base_building_prototype_id VARCHAR(36) NULL,
  tag VARCHAR(64) NULL, type_tag VARCHAR(16) NULL, height_data TEXT NOT NULL,
  user_id INT NOT NULL, project_id VARCHAR(36) NOT NULL, commit_id INT NOT NULL,
  PRIMARY KEY (custom_building_prototype_id)) DEFAULT CHARSET=utf8mb4;

CREATE TABLE creating_building_prototype_commit_relationship (
  project_id VARCHAR(36) NOT NULL, commit_id INT NOT NULL, creating_building_prototype_id VARCHAR(36) NOT NULL,
  PRIMARY KEY (project_id, commit_id, creating_building_prototype_id)) DEFAULT CHARSET=utf8mb4;
CREATE TABLE using_building_prototype_commit_relationship (
  project_id VARCHAR(36) NOT NULL, commit_id INT NOT NULL, using_building_prototype_id VARCHAR(36) NOT NULL,
  PRIMARY KEY (project_id, commit_id, using_building_prototype_id)) DEFAULT CHARSET=utf8mb4;
CREATE TABLE custom_building_prototype_commit_relationship (
  project_id VARCHAR(36) NOT NULL, commit_id INT NOT NULL, custom_building_prototype_id VARCHAR(36) NOT NULL,
  PRIMARY KEY (project_id, commit_id, custom_building_prototype_id)) DEFAULT CHARSET=utf8mb4;

CREATE TABLE building_template_table (
  building_template_id VARCHAR(36) NOT NULL, composition_tag VARCHAR(8) NOT NULL,
  building_prototype_id VARCHAR(36) NULL, dual_composition TEXT NULL,
  user_id INT NOT NULL, project_id VARCHAR(36) NOT NULL,
  PRIMARY KEY (building_template_id)) DEFAULT CHARSET=utf8mb4;

CREATE TABLE cal_solutions_table (
  solution_id VARCHAR(36) NOT NULL, building_nums TEXT NOT NULL, prototype_ids TEXT NOT NULL,
  project_id VARCHAR(36) NOT NULL, user_id INT NOT NULL, commit_id INT NOT NULL,
  PRIMARY KEY (solution_id)) DEFAULT CHARSET=utf8mb4;
CREATE TABLE cal_solution_commit_relationship (
  project_id VARCHAR(36) NOT NULL, commit_id INT NOT NULL, solution_id VARCHAR(36) NOT NULL,
  is_selected TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (project_id, commit_id, solution_id)) DEFAULT CHARSET=utf8mb4;

CREATE TABLE generation_table (
  generation_id VARCHAR(36) NOT NULL, parent_gen_id VARCHAR(36) NULL,
  is_original TINYINT(1) NOT NULL, is_modified TINYINT(1) NOT NULL, is_active TINYINT(1) NOT NULL,
  sunshine_uptodate TINYINT(1) NOT NULL, is_favorite TINYINT(1) NOT NULL DEFAULT 1,
  preview_url VARCHAR(1024) NULL, user_id INT NOT NULL, project_id VARCHAR(36) NOT NULL, commit_id INT NOT NULL,
  PRIMARY KEY (generation_id), KEY ix_parent (parent_gen_id), KEY ix_pc (project_id, commit_id)) DEFAULT CHARSET=utf8mb4;

CREATE TABLE generation_buildings_table (
  generation_id VARCHAR(36) NOT NULL, building_id VARCHAR(36) NOT NULL, template_id VARCHAR(36) NOT NULL,
  tag VARCHAR(64) NULL, position TEXT NOT NULL,
  PRIMARY KEY (generation_id, building_id)) DEFAULT CHARSET=utf8mb4;

-- Reference tables (read-only for the client; must be seeded)
CREATE TABLE fireprotectioncode_table (
  city_name VARCHAR(32) NOT NULL,
  multistory_building_height_threshold VARCHAR(32) NULL, highrise_building_height_threshold VARCHAR(32) NULL,
  superhighrise_building_height_threshold VARCHAR(32) NULL, distance_between_multistory_buildings VARCHAR(32) NULL,
  distance_between_multistory_highrise_buildings VARCHAR(32) NULL, distance_between_highrise_buildings VARCHAR(32) NULL,
  firefight_zone_distance VARCHAR(32) NULL, firefight_zone_width VARCHAR(32) NULL,
  PRIMARY KEY (city_name)) DEFAULT CHARSET=utf8mb4;

CREATE TABLE setback_interval_code_table (
  city_name VARCHAR(32) NOT NULL,
  multistory_setback_distance VARCHAR(32) NULL, highrise_setback_distance VARCHAR(32) NULL, main_facade_width VARCHAR(32) NULL,
  parallel_multistory_factor VARCHAR(32) NULL, parallel_multistory_interval VARCHAR(32) NULL,
  parallel_highrise_factor VARCHAR(32) NULL, parallel_highrise_interval VARCHAR(32) NULL,
  parallel_highrise_width_factor VARCHAR(32) NULL, parallel_superhighrise_interval VARCHAR(32) NULL,
  vertical_multistory_factor VARCHAR(32) NULL, vertical_multistory_interval VARCHAR(32) NULL,
  vertical_highrise_factor VARCHAR(32) NULL, vertical_highrise_interval VARCHAR(32) NULL,
  vertical_highrise_width_factor VARCHAR(32) NULL,
  using_trapezoid VARCHAR(8) NULL,      -- '0' | '1'  (NOT TINYINT(1))
  width_limit VARCHAR(64) NULL,         -- 'a:b,c:d,e:f', e.g. '3:0,8:5,19:6'
  PRIMARY KEY (city_name)) DEFAULT CHARSET=utf8mb4;

CREATE TABLE sunlight_accessment_code_table (
  city_name VARCHAR(32) NOT NULL,
  referenced_position_height VARCHAR(32) NULL, max_width VARCHAR(32) NULL, reference_year VARCHAR(8) NULL,
  reference_day VARCHAR(32) NULL, standard_hours VARCHAR(8) NULL, is_continuous VARCHAR(8) NULL,
  period_of_effective_sunlight VARCHAR(32) NULL,    -- optional; never queried
  PRIMARY KEY (city_name)) DEFAULT CHARSET=utf8mb4;

-- Planning codes: a row for 总体 (the fallback) and one for each city the city list enables.
INSERT INTO fireprotectioncode_table VALUES
  ('总体','27','54','100','6','9','13','5','10'),
  ('北京','27','54','100','6','9','13','5','10'),
  ('天津','27','54','100','6','9','13','5','10'),
  ('上海','27','54','100','6','9','13','5','10'),
  ('重庆','27','54','100','6','9','13','5','10'),
  ('石家庄','27','54','100','6','9','13','5','10'),
  ('太原','27','54','100','6','9','13','5','10'),
  ('呼和浩特','27','54','100','6','9','13','5','10'),
  ('沈阳','27','54','100','6','9','13','5','10'),
  ('长春','27','54','100','6','9','13','5','10'),
  ('哈尔滨','27','54','100','6','9','13','5','10'),
  ('南京','27','54','100','6','9','13','5','10'),
  ('杭州','27','54','100','6','9','13','5','10'),
  ('合肥','27','54','100','6','9','13','5','10'),
  ('福州','27','54','100','6','9','13','5','10'),
  ('南昌','27','54','100','6','9','13','5','10'),
  ('济南','27','54','100','6','9','13','5','10'),
  ('郑州','27','54','100','6','9','13','5','10'),
  ('武汉','27','54','100','6','9','13','5','10'),
  ('长沙','27','54','100','6','9','13','5','10'),
  ('广州','27','54','100','6','9','13','5','10'),
  ('南宁','27','54','100','6','9','13','5','10'),
  ('海口','27','54','100','6','9','13','5','10'),
  ('成都','27','54','100','6','9','13','5','10'),
  ('贵阳','27','54','100','6','9','13','5','10'),
  ('昆明','27','54','100','6','9','13','5','10'),
  ('拉萨','27','54','100','6','9','13','5','10'),
  ('西安','27','54','100','6','9','13','5','10'),
  ('兰州','27','54','100','6','9','13','5','10'),
  ('西宁','27','54','100','6','9','13','5','10'),
  ('银川','27','54','100','6','9','13','5','10'),
  ('乌鲁木齐','27','54','100','6','9','13','5','10');
INSERT INTO setback_interval_code_table (city_name, multistory_setback_distance, highrise_setback_distance, main_facade_width, parallel_multistory_factor, parallel_multistory_interval, parallel_highrise_factor, parallel_highrise_interval, parallel_highrise_width_factor, parallel_superhighrise_interval, vertical_multistory_factor, vertical_multistory_interval, vertical_highrise_factor, vertical_highrise_interval, vertical_highrise_width_factor, using_trapezoid, width_limit) VALUES
  ('总体','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('北京','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('天津','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('上海','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('重庆','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('石家庄','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('太原','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('呼和浩特','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('沈阳','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('长春','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('哈尔滨','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('南京','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('杭州','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('合肥','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('福州','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('南昌','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('济南','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('郑州','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('武汉','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('长沙','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('广州','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('南宁','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('海口','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('成都','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('贵阳','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('昆明','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('拉萨','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('西安','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('兰州','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('西宁','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('银川','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6'),
  ('乌鲁木齐','3','5','30','1.0','6','0.4','13','0.5','20','0.5','6','0.3','13','0.5','0','3:0,8:5,19:6');
INSERT INTO sunlight_accessment_code_table (city_name, referenced_position_height, max_width, reference_year, reference_day, standard_hours, is_continuous) VALUES
  ('总体','0.9','1.2','2024','大寒日','2','0'),
  ('北京','0.9','1.2','2024','大寒日','2','0'),
  ('天津','0.9','1.2','2024','大寒日','2','0'),
  ('上海','0.9','1.2','2024','冬至日','1','1'),
  ('重庆','0.9','1.2','2024','大寒日','2','0'),
  ('石家庄','0.9','1.2','2024','大寒日','2','0'),
  ('太原','0.9','1.2','2024','大寒日','2','0'),
  ('呼和浩特','0.9','1.2','2024','大寒日','2','0'),
  ('沈阳','0.9','1.2','2024','大寒日','2','0'),
  ('长春','0.9','1.2','2024','大寒日','2','0'),
  ('哈尔滨','0.9','1.2','2024','大寒日','2','0'),
  ('南京','0.9','1.2','2024','大寒日','2','0'),
  ('杭州','0.9','1.2','2024','大寒日','2','0'),
  ('合肥','0.9','1.2','2024','大寒日','2','0'),
  ('福州','0.9','1.2','2024','大寒日','2','0'),
  ('南昌','0.9','1.2','2024','大寒日','2','0'),
  ('济南','0.9','1.2','2024','大寒日','2','0'),
  ('郑州','0.9','1.2','2024','大寒日','2','0'),
  ('武汉','0.9','1.2','2024','大寒日','2','0'),
  ('长沙','0.9','1.2','2024','大寒日','2','0'),
  ('广州','0.9','1.2','2024','大寒日','2','0'),
  ('南宁','0.9','1.2','2024','大寒日','2','0'),
  ('海口','0.9','1.2','2024','大寒日','2','0'),
  ('成都','0.9','1.2','2024','大寒日','2','0'),
  ('贵阳','0.9','1.2','2024','大寒日','2','0'),
  ('昆明','0.9','1.2','2024','大寒日','2','0'),
  ('拉萨','0.9','1.2','2024','大寒日','2','0'),
  ('西安','0.9','1.2','2024','大寒日','2','0'),
  ('兰州','0.9','1.2','2024','大寒日','2','0'),
  ('西宁','0.9','1.2','2024','大寒日','2','0'),
  ('银川','0.9','1.2','2024','大寒日','2','0'),
  ('乌鲁木齐','0.9','1.2','2024','大寒日','2','0');
